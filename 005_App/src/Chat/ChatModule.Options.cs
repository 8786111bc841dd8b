namespace Chat
{
    public partial class ChatModule
    {
        /// <summary>
        /// The services that start active.
        /// </summary>
        private Options.ServiceOptions features;
    }
}

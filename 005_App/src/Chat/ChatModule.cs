/*
 * Registers the business-object assembly with the domain and adds two process holders, a chat
 * holder and an entity data export holder. Each holder starts active or stays unstarted depending
 * on a flag in the options given to the constructor. Holder names are the Title followed by a
 * suffix. The suspend, resume and close hooks do nothing.
 */
using VCLib.Server;

namespace Chat
{
    public partial class ChatModule : ServerModule
    {
        public ChatModule(ModuleStarter starter, Options.ServiceOptions features = Options.ServiceOptions.Full)
             : base(starter)
        {
            // Kept so that RegisterHolders can choose each holder's start state from these flags.
            this.features = features;
        }

        public override string Title
        {
            get { return "IxbeVel"; }
        }

        public override void Register()
        {
            Domain.Register(typeof(IxbeVel.Business.BusinessObject).Assembly);
        }

        public override void RegisterHolders()
        {
            // The chat holder starts active only when the Enabled option is set; otherwise it is
            // registered but not started.
            var running = this.features.HasFlag(Options.ServiceOptions.Enabled) ? ProcessStartState.startingAndActive : ProcessStartState.notStarted;
            Domain.AddHolder(
                this.Title + "ChatProcessHolder"
                , typeof(App.Chat.ChatProcessHandler)
                , running);

            // The export holder starts active only when the Secure flag is set, whatever the
            // Enabled flag says.
            running = this.features.HasFlag(Options.ServiceOptions.Secure) ? ProcessStartState.startingAndActive : ProcessStartState.notStarted;
            Domain.AddHolder(
                this.Title + "EntityDataExportProcessHolder"
                , typeof(EntityExport.EntityDataExportProcess)
                , running);
        }

        public override void OnSuspend()
        {

        }

        public override void OnResume()
        {

        }

        public override void OnClose()
        {

        }
    }
}

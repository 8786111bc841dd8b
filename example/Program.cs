using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using App.ChatEvents;
using App.ChatPackets;
using App.NumberGeneration;
using App.ServerConfig;
using App.Time;
using VCLib.Client;
using VCLib.Common;
using VCLib.Server;

namespace Example
{
    /// <summary>
    /// What the framework's client does, in one program with the server host:
    ///   Example calls [login]                  makes each client-side call of CommonEntities.cs once and prints what comes back;
    ///   Example form type key [type key ...]   opens an EntityDataForm on those records, with the IxbeVel module's tool strip item.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var server = new ModuleStarter();
            new Chat.ChatModule(server);
            server.Start("data.xml");
            if (args.Length > 0 && args[0] == "form")
            {
                server.Connect("alice");
                var client = new ClientModuleStarter();
                client.Load(typeof(Modules.IxbeVelModule));
                var form = new DataForms.EntityDataForm();
                form.Open(client, Enumerable.Range(0, (args.Length - 1) / 2)
                    .Select(i => new DataRecord(args[1 + 2 * i], new Guid(args[2 + 2 * i]))).ToList());
                Application.Run(form);
                return;
            }
            server.Connect(args.Length > 1 ? args[1] : "alice");
            Console.WriteLine("CreateChatPacket(InitChatProcess): " + ChatPacketFactory.CreateChatPacket("InitChatProcess", null));
            Console.WriteLine("GetNow: {0:O}", ClockSource.GetNow());
            Thread.Sleep(250);
            Console.WriteLine("GetNow after 250 ms: {0:O}", ClockSource.GetNow());
            var messages = EntityType.Find("IxbeVel.CHAT_MESSAGE").Id;
            Console.WriteLine("GenerateNumber: {0}, then {1}", NumberGenerator.GenerateNumber(messages, "Ticket"), NumberGenerator.GenerateNumber(messages, "Ticket"));
            Console.WriteLine("GetServerConfiguration(EntityDataFile): " + ServerConfigurator.GetServerConfiguration("EntityDataFile"));
            var chatEvent = ChatEventFactory.CreateChatEvent("Typing", "alice");
            Console.WriteLine("CreateChatEvent: {0}, EventType {1}", chatEvent.Name, chatEvent.GetParameter("EventType"));
            var presence = new App.Presence.UserPresence { UserName = "Bob Baker", IsOnline = false };
            Console.WriteLine("UserPresence: {0} ({1})", presence, presence.GetStatusText);
        }
    }
}

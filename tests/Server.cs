using System;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using VCLib.Common;
using VCLib.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The server host as the start sets it up: the chat module on the test data, with what clients get captured.</summary>
    public class Server
    {
        public static readonly Guid Ann = new Guid("20000000-0000-0000-0000-000000000001");
        public static readonly Guid Ben = new Guid("20000000-0000-0000-0000-000000000002");
        public static readonly Guid Cat = new Guid("20000000-0000-0000-0000-000000000003");
        public static readonly Guid Crew = new Guid("30000000-0000-0000-0000-000000000001");

        public readonly ModuleStarter Starter = new ModuleStarter();
        public readonly StringWriter Sent = new StringWriter();

        public Server()
        {
            Starter.Output = Sent;
            new Chat.ChatModule(Starter);
            Starter.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml"));
        }

        public object Run(string login, string process, object data = null, string packetType = null)
        {
            Starter.Connect(login);
            var p = new Process(process, data);
            if (packetType != null) p.CreateAttribute("PacketType", packetType);
            return Starter.Execute(p);
        }

        public object Chat(string login, string packetType, object data = null) => Run(login, "ChatProcess", data, packetType);

        /// <summary>The processes sent to the clients so far, as (client, process, data); the list starts anew.</summary>
        public JObject[] TakeSent()
        {
            var lines = Sent.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Sent.GetStringBuilder().Clear();
            return lines.Select(JObject.Parse).ToArray();
        }

        /// <summary>Runs the built server program on the given input; returns its output and exit code.</summary>
        public static (string Output, int ExitCode) RunProgram(string folder, string input)
        {
            var info = new ProcessStartInfo("mono", Path.Combine(folder, "TELNOTO.exe"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            using (var program = System.Diagnostics.Process.Start(info))
            {
                program.StandardInput.Write(input);
                program.StandardInput.Close();
                var output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                return (output, program.ExitCode);
            }
        }

        /// <summary>The output folder of the server program, built in the same configuration as the tests.</summary>
        public static string ProgramFolder()
        {
            var tests = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            return Path.Combine(tests.Parent.Parent.Parent.Parent.FullName, "001_TELNOTO", "bin", tests.Parent.Name, tests.Name);
        }
    }
}

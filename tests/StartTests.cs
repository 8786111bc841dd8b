/*
 * Checks start-up: the values the IxbeVel configuration section provides or defaults, a run of the
 * program over piped input lines, and the unhandled-exception log.
 */
using ConfigurationManager = System.Configuration.ConfigurationManager;
using System.IO;
using IxbeVel.Server;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void SectionValuesAndDefaultsAreReadAsTheConfigLoadsIt()
        {
            // Loads the section before any of the getters below is asked for a value.
            ConfigurationManager.GetSection("IxbeVel");

            Assert.Equal(4500, Configuration.GetServerPollInterval());
            Assert.True(Configuration.IsCCEnabled());
            Assert.Equal(25, Configuration.GetIpraMaximumFilesLoading());
            Assert.Equal(30 * 1000, Configuration.GetClientSendTimeout());
            Assert.Equal(1, Configuration.GetIpraLoadFolderCheckInterval());
            Assert.False(Configuration.IsStateDiagramEnabled());
            Assert.Equal(0, Configuration.GetMessageTimeout());
        }

        [Fact]
        public void TheProgramServesItsInputAndEndsWithIt()
        {
            // Each input line gives one output line: a JSON request answers with its result and an
            // unparseable line with an error object. The end of input ends the run with exit code
            // 0.
            var run = Server.RunProgram(Server.ProgramFolder(),
                "{\"user\":\"alice\",\"process\":\"ChatProcess\",\"parameters\":{\"PacketType\":\"InitChatProcess\"}}\nnot json\n");

            Assert.Equal(0, run.ExitCode);
            var lines = run.Output.Trim().Split('\n');
            Assert.Equal(2, lines.Length);
            Assert.Contains("\"UserName\":\"Alice Archer\"", lines[0]);
            Assert.StartsWith("{\"error\":", lines[1]);
        }

        [Fact]
        public void AnExceptionTheStartDoesNotCatchIsAppendedToTheLog()
        {
            // Works on a copy of the program folder, so the broken config and the log stay out of
            // the shared one.
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Server.ProgramFolder()))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            var config = Path.Combine(folder, "TELNOTO.exe.config");
            // An unparseable poll interval makes start-up throw an uncaught FormatException. The
            // log is appended to, so the earlier entry stays first.
            File.WriteAllText(config, File.ReadAllText(config).Replace("<ServerPollInterval>5000<", "<ServerPollInterval>soon<"));
            File.WriteAllText(Path.Combine(folder, "unhandle.log"), "earlier entry\n");

            var run = Server.RunProgram(folder, "");

            Assert.NotEqual(0, run.ExitCode);
            var log = File.ReadAllText(Path.Combine(folder, "unhandle.log"));
            Assert.StartsWith("earlier entry", log);
            Assert.Contains("IsTerminating: True", log);
            Assert.Contains("FormatException", log);
            Directory.Delete(folder, true);
        }
    }
}

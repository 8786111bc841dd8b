/*
 * Loads the module into a client starter and opens an entity form on one chat message record. It
 * then checks the export button and its dialog, and checks that the handler's Finish writes the
 * server's export document to the settings path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IxbeVel.Entities;
using VCLib.Client;
using VCLib.Common;
using Xunit;

namespace Tests
{
    public class ClientTests
    {
        [Fact]
        public void TheModuleRegistersItsExportWhoseFinishWritesTheServersDocument()
        {
            var server = new Server();
            server.Starter.Connect("ann");
            var starter = new ClientModuleStarter();
            starter.Load(typeof(Modules.IxbeVelModule));
            var handler = starter.Handlers.Single();
            Assert.Equal(handler.GetType(), starter.Views["IxbeVel.EntityDataExportClientModule"]);
            var records = new List<DataRecord> { new DataRecord("IxbeVel.CHAT_MESSAGE", new Guid("40000000-0000-0000-0000-000000000001")) };
            using (var form = new DataForms.EntityDataForm())
            {
                form.Open(starter, records);
                var item = form.ToolStrip.Items.Cast<ToolStripItem>().Single();
                Assert.Equal("Сохранить в xml", item.Text);
                Assert.NotNull(item.Image);

                // Each click opens the dialog again, also after a cancel.
                var dialogs = new HashSet<Form>();
                // A Windows Forms timer ticks on the UI thread while each click's modal dialog
                // runs and closes every newly opened form other than the entity form. HashSet.Add
                // both records dialogs and skips those already seen, so a count of two proves the
                // second click opened a new dialog.
                var timer = new Timer { Interval = 50 };
                timer.Tick += (sender, e) => { foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f != form && dialogs.Add(f)).ToList()) dialog.Close(); };
                timer.Start();
                item.PerformClick();
                item.PerformClick();
                timer.Stop();
                Assert.Equal(2, dialogs.Count);
            }

            var path = Path.GetTempFileName();
            var process = new Process("EntityDataExportProcess", records.Select(r => new EntityFilter(r)).ToList());
            process.SetProperty("ExportSettingsPath", path);
            var output = new ProcessOutput();
            output.SetResult(process, server.Starter.Execute(process));
            handler.Finish(process, output);

            // The record requested as CHAT_MESSAGE is written under its concrete text-message
            // element.
            Assert.Contains("<IxbeVel.CHAT_TEXT_MESSAGE ChatMessageID=\"40000000-0000-0000-0000-000000000001\"", File.ReadAllText(path));
        }
    }
}

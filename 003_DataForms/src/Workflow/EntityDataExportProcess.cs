/*
 * Adds an XML export process. GetProcessTypes lists it. Execute asks for a target file, stores its
 * path as a process property, and hands the entity records to the process as menu items. Finish
 * writes the output bytes to that path. Processes with any other name go to the base class.
 */
using System.Collections.Generic;
using System.Text;
using System.Collections;
using VCLib.Common;
using VCLib.Client;
using System.Windows.Forms;
using System.IO;
using IxbeVel.Entities;

namespace Workflow
{
    /// <summary>
    /// Процесс экспорта данных сущности.
    /// </summary>
    internal class EntityDataExportProcess : ProcessBase, IExportHandler
    {
        public override void Configure(ProcessContext context, Hashtable parameters) { }

        /// <summary>
        /// Возвращает типы процессов, добавляемые обработчиком.
        /// </summary>
        /// <returns>Типы процессов.</returns>
        public override List<ProcessItem> GetProcessTypes()
        {
            List<ProcessItem> panels = base.GetProcessTypes();

            // This name must match the string checked in Execute and Finish, or calls for this
            // process fall through to the base class.
            panels.Add(new ProcessItem("EntityDataExportProcess", null));

            return panels;
        }

        /// <summary>
        /// Выполняет процесс экспорта.
        /// </summary>
        /// <param name="process">Процесс.</param>
        /// <param name="output">Выходная информация процесса.</param>
        public override void Execute(Process process, ProcessOutput output)
        {
            string processName = process.Name;
            if (processName != "EntityDataExportProcess")
            {
                base.Execute(process, output);
                return;
            }

            // This is reset first so that a cancelled dialog leaves the process marked unchanged.
            process.PropertiesChanged = false;

            // The flag is set before the dialog opens and is never cleared here. Any later Execute
            // on the same parent returns at once, even if the dialog was cancelled.
            if (process.Parent.GetProperty(process.Name) != null) return;
            process.Parent.SetProperty(process.Name, true); //защита от повторного выполнения

            //создаем диалог выбора файла для сохранения результатов экспорта
            SaveFileDialog ofDialog = new SaveFileDialog();
            try
            {
                ofDialog.FileName = "Exported.xml";
                ofDialog.CheckFileExists = false;
                ofDialog.DefaultExt = Path.GetExtension(ofDialog.FileName);
                ofDialog.Filter = string.Format("{0} файл (*.{0})|*.{0}|Все файлы (*.*)|*.*", ofDialog.DefaultExt);

                // On cancel this call stores no path and collects no records.
                if (ofDialog.ShowDialog() != DialogResult.OK) return;

                process.SetProperty("ExportSettingsPath", ofDialog.FileName);
                process.PropertiesChanged = true;
            }
            finally
            {
                if (ofDialog != null)
                    ofDialog.Dispose();
            }

            //получаем записи для экспорта
            List<EntityFilter> entityPaths = new List<EntityFilter>();
            foreach (DataRecord op in QueryHelper.GetEntityPath<DataRecord>(process, null))
                entityPaths.Add(new EntityFilter(op));
            process.SetToolStripMenuItems(entityPaths);
        }

        /// <summary>
        /// Выполняет обработку выходного потока, содержащего результаты выполнения процесса сущности.
        /// </summary>
        /// <param name="process">Процесс, породивший поток.</param>
        /// <param name="output">Выходная информация процесса.</param>
        public override void Finish(Process process, ProcessOutput output)
        {
            string processName = process.Name;
            if (processName != "EntityDataExportProcess")
            {
                base.Finish(process, output);
                return;
            }
            
            // A write happens only when a path was stored and the output content is a byte array.
            // WriteAllBytes replaces any existing file.
            string exportSettingsPath = (string)process.GetProperty("ExportSettingsPath");
            byte[] stream;
            if (!string.IsNullOrEmpty(exportSettingsPath) && ((stream = output.GetContent(process) as byte[]) != null))
            {
                File.WriteAllBytes(exportSettingsPath, stream);
            }
        }

        public void AddToolbarButton(ProcessContext context, DataRecord record, string name, FormContext formContext)
        {
            // Adds a menu item with a localized caption and an icon from the IxbeVel.Client
            // resources.
            AddToolStripMenuItem(context, VLibResources.GetString("Сохранить в xml", "EntityDataExportProcess"), "IxbeVel.Client", "IxbeVel.Client.Resources.Save.ico");
        }
    }
}

// Stand-in for the VCLib framework's Windows Forms client: modules, process handlers and data forms
// with a tool strip. Processes run on the server host of the same program (ModuleStarter.Current).
// It is not the framework: it keeps only the members that the project's files call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VCLib.Common;
using VCLib.Server;

namespace VCLib.Client
{
    public abstract class ModuleBase
    {
        protected ClientModuleStarter m_Starter;

        protected ModuleBase(ClientModuleStarter starter) { m_Starter = starter; }

        public abstract string ModuleName { get; }
        public abstract void Register();
        public abstract void RegisterEntities();
        public abstract void OnLoad();
        public abstract void OnStart();
        public abstract void OnUnload();
    }

    /// <summary>Loads client modules and keeps the process handlers and views that they register.</summary>
    public class ClientModuleStarter
    {
        readonly List<ProcessBase> handlers = new List<ProcessBase>();
        readonly Dictionary<string, Type> views = new Dictionary<string, Type>();
        Assembly loading;

        public IReadOnlyList<ProcessBase> Handlers => handlers;
        public IReadOnlyDictionary<string, Type> Views => views;

        public ModuleBase Load(Type moduleType)
        {
            loading = moduleType.Assembly;
            var module = (ModuleBase)Activator.CreateInstance(moduleType, this);
            module.Register();
            module.RegisterEntities();
            module.OnLoad();
            module.OnStart();
            return module;
        }

        /// <summary>Registers every process handler of the module being loaded.</summary>
        public void RegisterProcessHandlers() =>
            handlers.AddRange(loading.GetTypes().Where(t => typeof(ProcessBase).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (ProcessBase)Activator.CreateInstance(t, true)));

        public void RegisterViewType(string name, Type type) => views[name] = type;
    }

    public static class ViewName
    {
        public static string Combine(string module, string view) => module + "." + view;
    }

    public static class VLibResources
    {
        /// <summary>The text in the client's language; the stand-in has only the one it is given.</summary>
        public static string GetString(string text, string key) => text;
    }

    public class ProcessItem : ProcessInfo
    {
        public ProcessItem(string name, string description) : base(name, description) { }
    }

    /// <summary>A form's records as the client has them: entity type name and key.</summary>
    public class DataRecord
    {
        public DataRecord(string typeName, Guid? key)
        {
            TypeName = typeName;
            Key = key;
        }

        public string TypeName { get; }
        public Guid? Key { get; }

        public override string ToString() => TypeName + " " + Key;
    }

    public class FormContext { }

    /// <summary>The form a handler works on, and the process its tool strip item runs.</summary>
    public class ProcessContext
    {
        internal ProcessContext(VCLibDataForm form, string processName)
        {
            Form = form;
            ProcessName = processName;
        }

        public VCLibDataForm Form { get; }
        public string ProcessName { get; }
    }

    public interface IExportHandler
    {
        void AddToolbarButton(ProcessContext context, DataRecord record, string name, FormContext formContext);
    }

    public abstract class ProcessBase
    {
        public virtual void Configure(ProcessContext context, Hashtable parameters) { }

        public virtual List<ProcessItem> GetProcessTypes() => new List<ProcessItem>();

        public virtual void Execute(Process process, ProcessOutput output) =>
            throw new NotSupportedException(GetType().Name + " does not run " + process.Name);

        public virtual void Finish(Process process, ProcessOutput output) =>
            throw new NotSupportedException(GetType().Name + " does not finish " + process.Name);

        /// <summary>Adds an item with the icon resource of the named assembly to the form's tool strip; a click runs the context's process.</summary>
        protected void AddToolStripMenuItem(ProcessContext context, string text, string assemblyName, string resourceName)
        {
            Image image;
            using (var icon = new Icon(Assembly.Load(assemblyName).GetManifestResourceStream(resourceName)))
                image = icon.ToBitmap();
            var item = new ToolStripButton(text, image) { Name = context.ProcessName, DisplayStyle = ToolStripItemDisplayStyle.ImageAndText };
            item.Click += (sender, e) => context.Form.Run(this, context.ProcessName);
            context.Form.ToolStrip.Items.Add(item);
        }
    }

    public static class QueryHelper
    {
        /// <summary>The records of the form that the process runs on.</summary>
        public static IEnumerable<T> GetEntityPath<T>(Process process, object filter) => ((IEnumerable)process.Parent.Data).OfType<T>();
    }

    /// <summary>A form on some records, with a tool strip that the export handlers fill.</summary>
    public class VCLibDataForm : Form
    {
        Process formProcess;

        public VCLibDataForm()
        {
            Size = new Size(640, 320);
            var list = new ListBox { Dock = DockStyle.Fill, Name = "Records" };
            ToolStrip = new ToolStrip { Dock = DockStyle.Top };
            Controls.Add(list);
            Controls.Add(ToolStrip);
        }

        public ToolStrip ToolStrip { get; }

        /// <summary>Shows the records and lets every export handler of the starter add its tool strip items.</summary>
        public void Open(ClientModuleStarter starter, IList<DataRecord> records)
        {
            formProcess = new Process(GetType().Name, records);
            Text = GetType().Name;
            ((ListBox)Controls["Records"]).Items.AddRange(records.Cast<object>().ToArray());
            foreach (var handler in starter.Handlers.OfType<IExportHandler>())
                foreach (var item in ((ProcessBase)handler).GetProcessTypes())
                {
                    var context = new ProcessContext(this, item.Name);
                    ((ProcessBase)handler).Configure(context, new Hashtable());
                    handler.AddToolbarButton(context, records.FirstOrDefault(), item.Name, new FormContext());
                }
        }

        /// <summary>Runs a process of a handler under a parent of its own that holds the form's records: Execute, then the server when it changed its properties, then Finish with the result.</summary>
        public void Run(ProcessBase handler, string processName)
        {
            var process = new Process(processName) { Parent = new Process(formProcess.Name, formProcess.Data) };
            var output = new ProcessOutput();
            handler.Execute(process, output);
            if (!process.PropertiesChanged) return;
            output.SetResult(process, ModuleStarter.Current.Execute(process));
            handler.Finish(process, output);
        }
    }
}

// Stand-in for the VCLib framework's processes, shared by its client and its server.
// It is not the framework: it keeps only the members that the project's files call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using VCLib.Server;

namespace VCLib.Common
{
    /// <summary>A named process with its parameters and data, sent from a client to a holder or from the server to a client.</summary>
    public class Process
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public Process(string name, object data = null)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }
        public object Data { get; set; }
        public Process Parent { get; set; }
        public bool PropertiesChanged { get; set; }

        public void CreateAttribute(string name, object value) => parameters[name] = value;
        public void SetProperty(string name, object value) => parameters[name] = value;
        public object GetProperty(string name) => FindParameter(name);
        public object FindParameter(string name) => parameters.TryGetValue(name, out var value) ? value : null;

        public object GetParameter(string name) =>
            parameters.TryGetValue(name, out var value) ? value : throw new ArgumentException(Name + " has no parameter " + name);

        /// <summary>Sets the data that goes with the process to the server: the items the handler collected.</summary>
        public void SetToolStripMenuItems(object items) => Data = items;

        /// <summary>A copy of the process, to be run as a child of this one.</summary>
        public Process CreateDynamicProcess()
        {
            var copy = new Process(Name, Data) { Parent = this };
            foreach (var pair in parameters) copy.parameters.Add(pair.Key, pair.Value);
            return copy;
        }
    }

    /// <summary>The results that holders set for the processes they ran.</summary>
    public class ProcessOutput
    {
        readonly Dictionary<Process, object> results = new Dictionary<Process, object>();

        public void SetResult(Process process, object value) => results[process] = value;
        public object GetContent(Process process) => results.TryGetValue(process, out var value) ? value : null;
    }

    public static class Functions
    {
        public static Process CreateSystem(string name, object data = null) => new Process(name, data);
    }

    /// <summary>Runs a process on the server host of this program, as the current user.</summary>
    public static class ApplyingProcessor
    {
        public static object Execute(Process process, Process source) => ModuleStarter.Current.Execute(process);
    }

    public static class Global
    {
        /// <summary>Nonzero when the program runs as a listener, away from the server.</summary>
        public static int VCListenerMode;
    }

    public static class JSON
    {
        public static string ObjectToJSON(object value) => JsonConvert.SerializeObject(value);
    }
}

namespace VCLib.Common.Tasks
{
    public static class Tools
    {
        /// <summary>Writes what the process can see of itself, for a crash log.</summary>
        public static void WriteExceptionDetail(TextWriter writer)
        {
            var process = System.Diagnostics.Process.GetCurrentProcess();
            writer.WriteLine("Process: {0} ({1}), started {2}", process.ProcessName, process.Id, process.StartTime);
            writer.WriteLine("Runtime: {0}, OS: {1}, 64-bit: {2}", Environment.Version, Environment.OSVersion, Environment.Is64BitProcess);
            writer.WriteLine("Working set: {0} bytes, threads: {1}", process.WorkingSet64, process.Threads.Count);
            writer.WriteLine("Command line: {0}", Environment.CommandLine);
        }
    }
}

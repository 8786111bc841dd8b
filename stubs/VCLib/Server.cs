// Stand-in for the VCLib framework's server host: modules, process holders, connected clients and
// sessions. Requests come one a line on standard input as JSON (see the README); results and the
// processes sent to connected clients go out one JSON line each. It is not the framework: it keeps
// only the members that the project's files call.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VCLib.Collections;
using VCLib.Common;
using VCLib.Entities;
using VCLib.ExpressionsEx;
using VCLib.Server.Clients;
using VCLib.Server.Handlers;

namespace VCLib.Collections
{
    public class SyncDictionary<TKey, TValue>
    {
        readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            set { lock (items) items[key] = value; }
        }

        public List<TValue> Values
        {
            get { lock (items) return items.Values.ToList(); }
        }

        public bool TryGetValue(TKey key, ref TValue value)
        {
            lock (items)
            {
                if (!items.TryGetValue(key, out var found)) return false;
                value = found;
                return true;
            }
        }

        public void Remove(TKey key)
        {
            lock (items) items.Remove(key);
        }

        public void Clear()
        {
            lock (items) items.Clear();
        }
    }
}

namespace VCLib.Server
{
    public enum ProcessStartState { notStarted, startingAndActive }

    public class ProcessInfo
    {
        public ProcessInfo(string name, string description) { Name = name; }

        public string Name { get; }
    }

    /// <summary>Runs the processes that it lists.</summary>
    public abstract class ProcessHolder
    {
        public virtual List<ProcessInfo> GetProcesses() => new List<ProcessInfo>();

        public virtual void Execute(Process process, ProcessOutput output) =>
            throw new NotSupportedException(GetType().Name + " does not run " + process.Name);
    }

    public abstract class ServerModule
    {
        protected ServerModule(ModuleStarter starter)
        {
            Domain = starter.Domain;
            starter.Modules.Add(this);
        }

        public Domain Domain { get; }
        public abstract string Title { get; }
        public abstract void Register();
        public abstract void RegisterHolders();
        public abstract void OnSuspend();
        public abstract void OnResume();
        public abstract void OnClose();
    }

    /// <summary>The entity types, the entity store and the process holders of the server.</summary>
    public class Domain
    {
        readonly Dictionary<string, ProcessHolder> holders = new Dictionary<string, ProcessHolder>();

        public Domain() { Register(typeof(Domain).Assembly); }

        public Manager Manager { get; } = new Manager();
        internal IEnumerable<ProcessHolder> ActiveHolders => holders.Values.Where(h => h != null);

        /// <summary>Makes an entity type of every entity class of the assembly.</summary>
        public void Register(Assembly assembly)
        {
            var previous = Apartment.Current;
            Apartment.Current = new Apartment(Manager, null);
            try
            {
                foreach (var type in assembly.GetTypes().Where(EntityType.IsEntityClass)) EntityType.For(type);
            }
            finally
            {
                Apartment.Current = previous;
            }
        }

        /// <summary>Registers a holder; only one that starts active runs processes.</summary>
        public void AddHolder(string name, Type type, ProcessStartState state) =>
            holders[name] = state == ProcessStartState.startingAndActive ? (ProcessHolder)Activator.CreateInstance(type) : null;
    }

    /// <summary>The server host: starts the modules, loads the store and runs requests as their users.</summary>
    public class ModuleStarter
    {
        internal readonly List<ServerModule> Modules = new List<ServerModule>();

        public ModuleStarter()
        {
            Current = this;
            ClientManager.ActiveClients.Clear();
            ClientManager.CurrentClient = null;
            UserRegistry.RegisteredUsers.Clear();
        }

        /// <summary>The host of this program, which client-side calls run on.</summary>
        public static ModuleStarter Current { get; private set; }
        public Domain Domain { get; } = new Domain();
        public TextWriter Output { get; set; } = Console.Out;

        public void Start(string dataFile)
        {
            foreach (var module in Modules)
            {
                module.Register();
                module.RegisterHolders();
            }
            if (!string.IsNullOrEmpty(dataFile)) Domain.Manager.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dataFile));
        }

        /// <summary>Runs one request a line until the end of the input; a line that fails gets an error line.</summary>
        public void Serve(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                object reply;
                try
                {
                    reply = new { result = Run(JObject.Parse(line)) };
                }
                catch (Exception e)
                {
                    while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                    reply = new { error = e.Message };
                }
                Output.WriteLine(JsonConvert.SerializeObject(reply));
            }
        }

        object Run(JObject request)
        {
            Connect((string)request["user"]);
            var data = request["data"];
            var type = (string)request["type"];
            var process = new Process((string)request["process"] ?? throw new ArgumentException("The request names no process"),
                data == null || data.Type == JTokenType.Null ? null : type == null ? data.ToObject<object>() : data.ToObject(Type.GetType(type, true)));
            foreach (var parameter in (JObject)request["parameters"] ?? new JObject())
                process.CreateAttribute(parameter.Key, parameter.Value.ToObject<object>());
            return Execute(process);
        }

        /// <summary>Makes the user with this login the current user, with the client it has connected.</summary>
        public Session Connect(string login)
        {
            var record = Domain.Manager.Records.FirstOrDefault(r => r.TypeName == "VCLib.BASE_USERS" && (string)r.Get("Login") == login)
                ?? throw new ArgumentException("No user has the login " + login);
            Apartment.Current = new Apartment(Domain.Manager, null);
            var session = new Session((UserEntity)BaseClass.Load("VCLib.BASE_USERS", record.Key));
            Apartment.Current = new Apartment(Domain.Manager, session);
            ClientManager.CurrentClient = ClientManager.ActiveClients.Values.FirstOrDefault(c => c.UserId == session.UserId);
            return session;
        }

        /// <summary>Runs a process as the current user and returns its result.</summary>
        public object Execute(Process process)
        {
            var output = new ProcessOutput();
            var session = Session.Current;
            switch (process.Name)
            {
                case "REGISTER_USER":
                case "REREGISTER_USER":
                    var client = ClientManager.CurrentClient ?? new ActiveClient(session, Output);
                    ClientManager.ActiveClients[client.Id] = ClientManager.CurrentClient = client;
                    UserRegistry.RegisteredUsers[client.UserId] = session.User;
                    process.Data = new RegisterUserProcess(client.Id);
                    break;
                case "UNREGISTER_USER":
                    ClientManager.ActiveClients.Remove((ClientManager.CurrentClient ?? throw new InvalidOperationException(
                        session.User.Login + " has no connected client")).Id);
                    break;
                case "GenerateNumberProcess":
                    return Domain.Manager.NextNumber(Convert.ToInt32(process.GetParameter("EntityID"), CultureInfo.InvariantCulture),
                        (string)process.GetParameter("NumberName"));
                case "ServerConfigurationProcess":
                    return ConfigurationManager.AppSettings[(string)process.Data];
                default:
                    var holder = Domain.ActiveHolders.FirstOrDefault(h => h.GetProcesses().Any(p => p.Name == process.Name))
                        ?? throw new ArgumentException("No active holder runs " + process.Name);
                    holder.Execute(process, output);
                    return output.GetContent(process);
            }
            foreach (var handler in Domain.ActiveHolders.OfType<ProcessHandlerBase>().Where(h => h.GetUserProcesses().Any(p => p.Name == process.Name)))
                handler.HandleUserRegistration(ProcessEvent.Executed, process, output);
            if (process.Name == "UNREGISTER_USER") ClientManager.CurrentClient = null;
            return output.GetContent(process);
        }
    }

    public static class XmlUtility
    {
        /// <summary>Reads the element of the section named name: its text, or the given attribute; the value stays when it is absent.</summary>
        public static void GetValue<T>(XmlNode section, string name, ref T value, string attribute = null)
        {
            var node = section.SelectSingleNode(name);
            var text = node == null ? null : attribute == null ? node.InnerText : node.Attributes[attribute]?.Value;
            if (text != null) value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}

namespace VCLib.Server.Handlers
{
    public enum ProcessEvent { Executed }

    public class ProcessRegistration : ProcessInfo
    {
        public ProcessRegistration(string name, string description) : base(name, description) { }
    }

    /// <summary>A holder that gets the server processes it lists as packets, and the user processes it lists once they ran.</summary>
    public abstract class ProcessHandlerBase : ProcessHolder
    {
        public virtual List<ProcessRegistration> GetServerProcesses() => new List<ProcessRegistration>();

        public virtual List<ProcessRegistration> GetUserProcesses() => new List<ProcessRegistration>();

        public override List<ProcessInfo> GetProcesses() => GetServerProcesses().Cast<ProcessInfo>().ToList();
        public override void Execute(Process process, ProcessOutput output) => DispatchPacket(process, output);

        public abstract void DispatchPacket(Process process, ProcessOutput output);
        public virtual void HandleUserRegistration(ProcessEvent processEvent, Process process, ProcessOutput output) { }
    }
}

namespace VCLib.Server.Clients
{
    /// <summary>A connected client; what the server sends it is printed as one JSON line.</summary>
    public class ActiveClient
    {
        readonly TextWriter output;

        public ActiveClient(Session session, TextWriter output)
        {
            Session = session;
            this.output = output;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public Session Session { get; }
        public Guid UserId => Session.UserId.Value;

        public void Send(Process process)
        {
            lock (output) output.WriteLine(JsonConvert.SerializeObject(new { client = Session.User.Login.ToString(), process = process.Name, data = process.Data }));
        }
    }

    public static class ClientManager
    {
        public static readonly SyncDictionary<Guid, ActiveClient> ActiveClients = new SyncDictionary<Guid, ActiveClient>();
        /// <summary>The client of the user whose request runs.</summary>
        public static ActiveClient CurrentClient { get; set; }
    }

    public static class UserRegistry
    {
        public static readonly SyncDictionary<Guid, UserEntity> RegisteredUsers = new SyncDictionary<Guid, UserEntity>();
    }

    /// <summary>The data of a REGISTER_USER process: the client that registered.</summary>
    public class RegisterUserProcess
    {
        readonly Guid clientId;
        ActiveClient client;

        public RegisterUserProcess(Guid clientId) { this.clientId = clientId; }

        public ActiveClient Client => client;

        /// <summary>Finds the registered client among the connected ones.</summary>
        public void Prepare() => ClientManager.ActiveClients.TryGetValue(clientId, ref client);
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using App.Chat;
using App.Messages;
using App.Presence;
using App.Relations;
using GEst.Common;
using IxbeVel.Entities;
using VCLib.Collections;
using VCLib.Common;
using VCLib.Entities;
using VCLib.Expressions;
using VCLib.Server;
using VCLib.Server.Clients;
using VCLib.Server.Handlers;

namespace App.Core
{
    // One-line forwarders of the server module, each standing for one member access, constructor or operator.
    internal static class AddressBook { internal static Encoding GetEncoding() => Encoding.UTF8; }
    internal static class AddressResolver { internal static byte[] ToArray(MemoryStream stream) => stream.ToArray(); }
    internal static class AggregateFactory { internal static Aggregate Create(QueryExpression column) => new Aggregate(column); }
    internal static class AlarmService { internal static int ToInt32(Field field) => (int)field; }
    internal static class BaseCalls
    {
        internal static List<ProcessRegistration> GetServerProcesses(ProcessHandlerBase handler) => handler.BaseServerProcesses();
        internal static List<ProcessRegistration> GetUserProcesses(ProcessHandlerBase handler) => handler.BaseUserProcesses();
    }
    internal static class CallbackInvoker { internal static ActiveClient GetCurrentClient() => ClientManager.CurrentClient; }
    internal static class CallCenterBridge { internal static void SetOnline(UserPresence user, bool online) => user.IsOnline = online; }
    internal static class CallDispatcher { internal static ActiveClient GetClient(RegisterUserProcess process) => process.Client; }
    internal static class ChannelFactory { internal static DataType GetDataType(ValueProperty property) => property.DataType; }
    internal static class ChatMessageReader { internal static UserEntity GetReceiverUser(ChatMessage message) => message.UserTo; }
    internal static class ChatUserFactory { internal static UserPresence Create() => new UserPresence(); }
    internal static class ChunkReader { internal static void SetLastReadDate(UserPresence user, DateTime? date) => user.LastSeen = date; }
    internal static class ChunkWriter { internal static bool Read(IDataReader reader) => reader.Read(); }
    internal static class ClientListReader { internal static List<ActiveClient> GetClients(SyncDictionary<Guid, ActiveClient> clients) => clients.Values; }
    internal static class ClientProxy { internal static App.Messaging.UserMessages CreateUserMessages() => new App.Messaging.UserMessages(); }
    internal static class ClientRegistry
    {
        internal static void Register(Domain domain) => domain.Register(typeof(IxbeVel.Business.BusinessObject).Assembly);
        internal static void SetName(UserPresence user, string name) => user.UserName = name;
    }
    internal static class ClientSessionReader { internal static Session GetSession(ActiveClient client) => client.Session; }
    internal static class ColumnExpressionFactory { internal static ColumnExpression Create(Column column) => new ColumnExpression(column); }
    internal static class ColumnFactory { internal static Column FromExpression(QueryExpression expression) => new Column(expression); }
    internal static class CommandFactory { internal static QueryCommand Create(TableQuery query) => new QueryCommand(query); }
    internal static class ComparisonFactory { internal static Condition Create(QueryExpression left, QueryExpression right, ComparisonOperator op) => new Condition(left, right, op); }
    internal static class CompressionHelper { internal static string GetPrefix(ServerModule module) => module.Title; }
    internal static class ConditionFactory
    {
        internal static Condition Equal(QueryExpression left, QueryExpression right) => new Condition(left, right, ComparisonOperator.Equal);
        internal static Condition Create(QueryExpression left, QueryExpression right, ComparisonOperator op) => new Condition(left, right, op);
    }
    internal static class ConditionGroupBuilder { internal static void Add(ConditionGroup group, QueryExpression condition) => group.Add(condition); }
    internal static class ConditionGroupFactory { internal static ConditionGroup CreateAnd() => new ConditionGroup(GroupOperator.And); }
    internal static class ConfigurationCache
    {
        internal static object GetParameter(Process process, string name) => process.GetParameter(name);
        internal static object FindParameter(Process process, string name) => process.FindParameter(name);
    }
    internal static class ConnectionMonitor { internal static Guid GetUserId(ActiveClient client) => client.UserId; }
    internal static class ConnectionPool { internal static int GetFieldCount(IDataReader reader) => reader.FieldCount; }
    internal static class ConstantFactory { internal static Constant Create(object value) => new Constant(value); }
    internal static class DataMapper { internal static void SetEncoding(XmlWriterSettings settings, Encoding encoding) => settings.Encoding = encoding; }
    internal static class DiagnosticLogger { internal static void SetIndent(XmlWriterSettings settings, bool indent) => settings.Indent = indent; }
    internal static class EndpointRegistry { internal static XmlWriterSettings CreateSettings() => new XmlWriterSettings(); }
    internal static class EntityIdReader { internal static IdentityField GetId(ChatGroup group) => group.ChatGroupId; }
    internal static class EntityQueryFactory { internal static EntityQuery Create() => new EntityQuery(); }
    internal static class EntityTypeIds { internal static EntityType FromId(int id) => EntityType.FromId(id); }
    internal static class EntityTypeLookup { internal static EntityType Find(string name) => EntityType.Find(name); }
    internal static class ErrorTranslator { internal static bool IsSupported(Type type) => type.IsSerializable; }
    internal static class EventPublisher { internal static void InvokeLoadReadDates(ChatProcessHandler handler) => handler.LoadReadDates(); }
    internal static class FieldExpressionFactory { internal static Column Create(string name) => new Column(name); }
    internal static class FieldListFactory { internal static SelectList Create() => new SelectList(); }
    internal static class FieldListWriter { internal static void Add(SelectList list, QueryExpression field) => list.Add(field); }
    internal static class FileLoader
    {
        internal static object GetValue(Field field) => field.Value;
        internal static Guid GetValue(Guid? value) => value.Value;
    }
    internal static class FileSystemWatcherAdapter { internal static XmlWriter CreateWriter(Stream stream, XmlWriterSettings settings) => XmlWriter.Create(stream, settings); }
    internal static class FolderWatcher { internal static ChatProcessHandler.UserIdResolver CreateUserIdResolver() => new ChatProcessHandler.UserIdResolver(); }
    internal static class GroupByBuilder { internal static void Add(TableQuery query, QueryExpression expression) => query.GroupBy(expression); }
    internal static class HandlerRegistry
    {
        internal static Guid GetId(Message message) => message.MessageId;
        internal static Guid GetSenderId(Message message) => message.SenderId;
    }
    internal static class HeartbeatTimer { internal static IDataReader ExecuteReader(QueryCommand command) => command.ExecuteReader(); }
    internal static class HolderRegistry { internal static void Add(Domain domain, string name, Type type, ProcessStartState state) => domain.AddHolder(name, type, state); }
    internal static class ListenerRegistry { internal static void SetValue(Field field, object value) => field.Value = value; }
    internal static class LoadOptionsBuilder { internal static void Include(LoadOptions options, ColumnExpression path) => options.Include(path); }
    internal static class LoadOptionsFactory { internal static LoadOptions Create(Column column) => new LoadOptions(column); }
    internal static class LockManager { internal static void InvokeSendToAllClients(ChatProcessHandler handler, Process process) => handler.SendToAllClients(process); }
    internal static class LogFormatter { internal static void SetValue(Field field, object value) => field.Value = value; }
    internal static class ManagementAgent { internal static List<object[]> ExecuteRows(TableQuery query) => query.ExecuteRows(); }
    internal static class MessageAssembler { internal static IEnumerator<BaseClass> GetEnumerator(EntityReader reader) => reader.GetEnumerator(); }
    internal static class MessageDataConverter { internal static Message Convert(ChatProcessHandler handler, ChatUserMessage row) => handler.ToMessageData(row); }
    internal static class MessageDataReader
    {
        internal static UserPresence GetReceiverId(Message message) => message.Recipient;
        internal static UserPresence GetUserId(Message message) => message.Recipient;
    }
    internal static class MessageDispatcher { internal static EntityProperty GetKeyProperty(EntityType type) => type.KeyProperty; }
    internal static class MessageEncoder { internal static void SetUserId(UserPresence user, Guid id) => user.UserId = id; }
    internal static class MessageFilter { internal static void Save(BaseClass entity) => entity.Save(); }
    internal static class MessageFilterFactory { internal static ChatProcessHandler.MessageFilter Create() => new ChatProcessHandler.MessageFilter(); }
    internal static class MessageRouter { internal static void Send(ActiveClient client, Process process) => client.Send(process); }
    internal static class MessageStatusReader { internal static MessageStatuses.MessageStatus GetStatus(Message message) => message.Status; }
    internal static class NameBuilder { internal static string Combine(string prefix, string name) => prefix + name; }
    internal static class NotificationQueue { internal static Guid GetValue(UserPresence user) => user.UserId; }
    internal static class OperationContext { internal static Guid ToGuid(Field field) => (Guid)field; }
    internal static class OperatorGroupFactory { internal static ConditionGroup Create(GroupOperator op) => new ConditionGroup(op); }
    internal static class OrderByBuilder { internal static void Add(Query query, QueryExpression expression) => query.OrderBy(expression); }
    internal static class OwnerLookup { internal static EntityType GetOwner(EntityProperty property) => property.Owner; }
    internal static class ParameterFactory { internal static Parameter Create(SessionParameters parameter) => new Parameter(parameter); }
    internal static class PathExpressionFactory { internal static PathExpression Create(QueryExpression[] elements) => new PathExpression(elements); }
    internal static class PathFactory { internal static ColumnExpression Create(PathElement[] path) => new ColumnExpression(path); }
    internal static class PayloadSerializer { internal static void ExecuteBase(ProcessHolder holder, Process process, ProcessOutput output) => holder.BaseExecute(process, output); }
    internal static class PersonNameReader { internal static TextField GetFullName(Person person) => person.FullName; }
    internal static class PipelineStage { internal static string GetName(EntityProperty property) => property.Name; }
    internal static class ProcessInfoFactory { internal static ProcessInfo Create(string name, string description) => new ProcessInfo(name, description); }
    internal static class ProcessList { internal static List<ProcessInfo> GetBase(ProcessHolder holder) => holder.BaseProcesses(); }
    internal static class ProcessMonitor { internal static Type FromHandle(RuntimeTypeHandle handle) => Type.GetTypeFromHandle(handle); }
    internal static class ProcessRegistrationFactory { internal static ProcessRegistration Create(string name, string description) => new ProcessRegistration(name, description); }
    internal static class PropertyLookup { internal static IEnumerable<EntityProperty> GetProperties(EntityType type) => type.Properties; }
    internal static class PropertyTypeReader { internal static Type GetValueType(EntityProperty property) => property.ValueType; }
    internal static class ProtocolHandler { internal static void Prepare(RegisterUserProcess process) => process.Prepare(); }
    internal static class ProtocolRegistry
    {
        internal static void InvokeSendMessage(ChatProcessHandler handler, Process process, ProcessOutput output) => handler.SendMessage(process, output);
        internal static void InvokeChangeMessageStatus(ChatProcessHandler handler, Process process, ProcessOutput output) => handler.ChangeMessageStatus(process, output);
        internal static void InvokeInitChat(ChatProcessHandler handler, Process process, ProcessOutput output) => handler.InitChat(process, output);
        internal static void InvokeGetMessages(ChatProcessHandler handler, Process process, ProcessOutput output) => handler.GetMessages(process, output);
        internal static void InvokeGetUsers(ChatProcessHandler handler, Process process, ProcessOutput output) => handler.GetUsers(process, output);
        internal static void InvokeGetNewMessagesInfo(ChatProcessHandler handler, Process process, ProcessOutput output) => handler.GetNewMessagesInfo(process, output);
    }
    internal static class QueryExecutor { internal static EntityReader Execute(EntityQuery query) => query.Execute(); }
    internal static class QueryFilterFactory { internal static TableQuery Create(string tableName, QueryExpression where) => new TableQuery(tableName, where); }
    internal static class QueryRunner { internal static QueryCommand Prepare(TableQuery query) => new QueryCommand(query); }
    internal static class ReceiverGroupReader { internal static ChatGroup GetReceiverGroup(ChatMessage message) => message.ChatGroup; }
    internal static class ReceiverUserReader { internal static IdentityField GetId(UserEntity user) => user.UserID; }
    internal static class ReferenceTarget { internal static EntityType GetTargetType(ReferenceProperty property) => property.TargetType; }
    internal static class RequestParser { internal static bool MoveNext(IEnumerator enumerator) => enumerator.MoveNext(); }
    internal static class RequestQueue { internal static string ToText(Field field) => field.ToString(); }
    internal static class ResourceLoader { internal static DateTime GetNow() => DateTime.Now; }
    internal static class ResponseBuilder
    {
        internal static bool IsComputed(EntityProperty property) => property.IsComputed;
        internal static bool IsPersistent(EntityProperty property) => property.IsPersistent;
    }
    internal static class ResponseCache { internal static void SetResult(ProcessOutput output, Process process, object value) => output.SetResult(process, value); }
    internal static class RetryScheduler { internal static void WriteAttribute(XmlWriter writer, string name, string value) => writer.WriteAttributeString(name, value); }
    internal static class RouteTable { internal static int GetValues(IDataReader reader, object[] values) => reader.GetValues(values); }
    internal static class SecurityProvider
    {
        internal static string GetProcessName(Process process) => process.Name;
        internal static string GetName(Process process) => process.Name;
    }
    internal static class SelectListBuilder { internal static void Add(SelectList list, QueryExpression item) => list.Add(item); }
    internal static class SelectListFactory { internal static SelectList Create() => new SelectList(); }
    internal static class ServiceBroker { internal static void SetLoadOptions(EntityQuery query, LoadOptions options) => query.LoadOptions = options; }
    internal static class ServiceHost { internal static Process CreateProcess(string name, object data) => new Process(name, data); }
    internal static class SessionAccessor { internal static Session GetCurrentSession() => Session.Current; }
    internal static class SessionStore { internal static bool AreEqual(string a, string b) => a == b; }
    internal static class SessionTracker { internal static BaseClass LoadEntity(string typeName, object key) => BaseClass.Load(typeName, key); }
    internal static class SessionUserIdReader { internal static Guid? GetUserId(Session session) => session.UserId; }
    internal static class SessionUserReader { internal static UserEntity GetUser(Session session) => session.User; }
    internal static class SortBuilder { internal static void Add(Query query, QueryExpression expression, bool descending) => query.OrderBy(expression, descending); }
    internal static class SourceExpressionFactory { internal static TypeCast Create(string typeName) => new TypeCast(typeName); }
    internal static class StateMachine { internal static void SetTableName(Query query, string name) => query.TableName = name; }
    internal static class StateTracker { internal static bool IsEarlier(DateTime a, DateTime b) => a < b; }
    internal static class StatusDateReader { internal static DateTimeField GetStatusDate(ChatUserMessage row) => row.UpdateTime; }
    internal static class StatusReader { internal static TextField GetStatus(ChatUserMessage row) => row.Status; }
    internal static class StatusReporter { internal static object GetData(Process process) => process.Data; }
    internal static class StreamBuffer { internal static void Dispose(IDisposable disposable) => disposable.Dispose(); }
    internal static class SubQueryFactory { internal static TableQuery Create(string tableName, QueryExpression where) => new TableQuery(tableName, where); }
    internal static class TableQueryFactory { internal static TableQuery Create() => new TableQuery(); }
    internal static class TaskScheduler { internal static void WriteEndElement(XmlWriter writer) => writer.WriteEndElement(); }
    internal static class ThreadPoolManager { internal static void SetOuterLevel(ColumnExpression expression, int level) => expression.OuterLevel = level; }
    internal static class TimeoutPolicy
    {
        internal static bool AreDifferent(Guid a, Guid b) => a != b;
        internal static bool EqualsValue(Guid a, object b) => a.Equals(b);
    }
    internal static class TokenValidator { internal static string GetName(EntityType type) => type.Name; }
    internal static class TypeCastFactory { internal static TypeCast Create(string typeName) => new TypeCast(typeName); }
    internal static class TypeComparer { internal static bool IsCompatible(EntityType type, EntityType other, bool deep) => type.IsCompatible(other, deep); }
    internal static class UserIdReader { internal static IdentityField GetId(UserEntity user) => user.UserID; }
    internal static class UserMessageReader { internal static ChatMessage GetMessage(ChatUserMessage row) => row.ChatMessage; }
    internal static class UserPairFactory { internal static UserPair Create(Guid from, Guid to) => new UserPair(from, to); }
    internal static class UserPersonReader { internal static Person GetPerson(UserEntity user) => user.Person; }
    internal static class ValidationRule { internal static void WriteStartElement(XmlWriter writer, string name) => writer.WriteStartElement(name); }
    internal static class ValueFactory { internal static Constant Create(object value) => new Constant(value); }
    internal static class ValueListFactory { internal static ValueList Create(QueryExpression[] items) => new ValueList(items); }
    internal static class WorkItemQueue { internal static MemoryStream CreateStream() => new MemoryStream(); }
}

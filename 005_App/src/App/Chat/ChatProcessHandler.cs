namespace App.Chat {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Data;
    using VCLib.Common;
    using VCLib.Entities;
    using IxbeVel.Entities;
    using Entities = IxbeVel.Entities;
    using Queries = VCLib.Expressions;
    using Clients = VCLib.Server.Clients;
    using Handlers = VCLib.Server.Handlers;
    using Collections = VCLib.Collections;
    
    
    public sealed partial class ChatProcessHandler : Handlers.ProcessHandlerBase {
        
        public override System.Collections.Generic.List<Handlers.ProcessRegistration> GetServerProcesses() {
            System.Collections.Generic.List<Handlers.ProcessRegistration> processes = Core.BaseCalls.GetServerProcesses(this);
            processes.Add(Core.ProcessRegistrationFactory.Create("ChatProcess", null));
            return processes;
        }
        
        public override System.Collections.Generic.List<Handlers.ProcessRegistration> GetUserProcesses() {
            System.Collections.Generic.List<Handlers.ProcessRegistration> processes = Core.BaseCalls.GetUserProcesses(this);
            processes.Add(Core.ProcessRegistrationFactory.Create("REGISTER_USER", null));
            processes.Add(Core.ProcessRegistrationFactory.Create("UNREGISTER_USER", null));
            processes.Add(Core.ProcessRegistrationFactory.Create("REREGISTER_USER", null));
            return processes;
        }
        
        internal void LoadReadDates() {
            Queries.TableQuery query = Core.TableQueryFactory.Create();
            Core.StateMachine.SetTableName(query, "IxbeVel.CHAT_MESSAGE");
            Queries.SelectList select = Core.SelectListFactory.Create();
            Core.SelectListBuilder.Add(select, Entities.ChatMessage.Sender);
            Core.SelectListBuilder.Add(select, Core.ColumnFactory.FromExpression(Core.PathExpressionFactory.Create(new Queries.PathElement[] {
                            Entities.ChatMessage.ReceiverUser,
                            Entities.ChatMessage.ReceiverGroup})));
            Core.SelectListBuilder.Add(select, Core.AggregateFactory.Create(Entities.ChatMessage.SentDate));
            query.Select = select;
            Core.GroupByBuilder.Add(query, Entities.ChatMessage.Sender);
            Core.GroupByBuilder.Add(query, Core.ColumnFactory.FromExpression(Core.PathExpressionFactory.Create(new Queries.PathElement[] {
                            Entities.ChatMessage.ReceiverUser,
                            Entities.ChatMessage.ReceiverGroup})));
            foreach (var row in (System.Collections.Generic.List<object[]>)Core.ManagementAgent.ExecuteRows(query))
            {
                readDates.Add(Core.UserPairFactory.Create(((System.Guid)(row[0])), ((System.Guid)(row[1]))), ((System.DateTime)(row[2])));
            }
        }
        
        public override void DispatchPacket(VCLib.Common.Process process, VCLib.Common.ProcessOutput output) {
            string packetType = (string)Core.ConfigurationCache.GetParameter(process, "PacketType");
            if (Core.SessionStore.AreEqual(packetType, "SendMessageProcess")) {
                Core.ProtocolRegistry.InvokeSendMessage(this, process, output);
            }
            else if ((Core.SessionStore.AreEqual(packetType, "MessageReceiveProcess") 
                        || Core.SessionStore.AreEqual(packetType, "MessageReadProcess"))) {
                Core.ProtocolRegistry.InvokeChangeMessageStatus(this, process, output);
            }
            else if (Core.SessionStore.AreEqual(packetType, "InitChatProcess")) {
                Core.ProtocolRegistry.InvokeInitChat(this, process, output);
            }
            else if (Core.SessionStore.AreEqual(packetType, "GetMessagesProcess")) {
                Core.ProtocolRegistry.InvokeGetMessages(this, process, output);
            }
            else if (Core.SessionStore.AreEqual(packetType, "GetUsersProcess")) {
                Core.ProtocolRegistry.InvokeGetUsers(this, process, output);
            }
            else if (Core.SessionStore.AreEqual(packetType, "GetNewMessagesInfoProcess")) {
                Core.ProtocolRegistry.InvokeGetNewMessagesInfo(this, process, output);
            }
            else if (Core.SessionStore.AreEqual(packetType, "GetDateTime")) {
                Core.ResponseCache.SetResult(output, process, Core.ResourceLoader.GetNow());
            }
        }
        
        internal void InitChat(VCLib.Common.Process process, VCLib.Common.ProcessOutput output) {
            if ((this.readDates.Count == 0)) {
                Core.EventPublisher.InvokeLoadReadDates(this);
            }
            UserEntity user = ((UserEntity)(Core.SessionUserReader.GetUser(Core.SessionAccessor.GetCurrentSession())));
            Presence.UserPresence clientTableData = Core.ChatUserFactory.Create();
            Core.ClientRegistry.SetName(clientTableData, Core.RequestQueue.ToText(Core.PersonNameReader.GetFullName(Core.UserPersonReader.GetPerson(user))));
            Core.MessageEncoder.SetUserId(clientTableData, Core.OperationContext.ToGuid(Core.UserIdReader.GetId(user)));
            Core.CallCenterBridge.SetOnline(clientTableData, true);
            Core.ResponseCache.SetResult(output, process, clientTableData);
        }
        
        internal void GetNewMessagesInfo(VCLib.Common.Process process, VCLib.Common.ProcessOutput output) {
            Queries.EntityQuery message = Core.EntityQueryFactory.Create();
            Core.StateMachine.SetTableName(message, "IxbeVel.CHAT_USER_MESSAGE");
            Queries.LoadOptions messageTable = Core.LoadOptionsFactory.Create(Entities.ChatUserMessage.StatusField);
            Core.LoadOptionsBuilder.Include(messageTable, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.Sender}));
            Core.LoadOptionsBuilder.Include(messageTable, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.ReceiverUser}));
            Core.LoadOptionsBuilder.Include(messageTable, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.ReceiverGroup,
                            Entities.ChatGroup.nameKey}));
            Core.LoadOptionsBuilder.Include(messageTable, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.SentDate}));
            Core.LoadOptionsBuilder.Include(messageTable, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Core.TypeCastFactory.Create("IxbeVel.CHAT_TEXT_MESSAGE"),
                            Entities.ChatTextMessage.Text}));
            Core.LoadOptionsBuilder.Include(messageTable, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Core.TypeCastFactory.Create("IxbeVel.CHAT_DATA_MESSAGE"),
                            Entities.ChatDataMessage.Data,
                            Entities.ChatFile.fileNameKey}));
            Core.LoadOptionsBuilder.Include(messageTable, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Core.TypeCastFactory.Create("IxbeVel.CHAT_DATA_MESSAGE"),
                            Entities.ChatDataMessage.Data,
                            Entities.ChatFile.fileSizeKey}));
            Core.ServiceBroker.SetLoadOptions(message, messageTable);
            Queries.ConditionGroup whereConditions = Core.ConditionGroupFactory.CreateAnd();
            Core.ConditionGroupBuilder.Add(whereConditions, Core.ConditionFactory.Equal(Entities.ChatUserMessage.User, Core.ParameterFactory.Create(Queries.SessionParameters.CurrentUserId)));
            Core.ConditionGroupBuilder.Add(whereConditions, Core.ComparisonFactory.Create(Entities.ChatUserMessage.StatusField, Core.ValueFactory.Create(2), Queries.ComparisonOperator.LessThan));
            message.Where = whereConditions;
            Core.OrderByBuilder.Add(message, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.SentDate}));
            Queries.EntityReader reader = Core.QueryExecutor.Execute(message);
            System.Collections.Generic.Dictionary<System.Guid, Messaging.UserMessages> result = new System.Collections.Generic.Dictionary<System.Guid, Messaging.UserMessages>();
            System.Collections.Generic.IEnumerator<BaseClass> enumerator = Core.MessageAssembler.GetEnumerator(reader);
            try {
                while (Core.RequestParser.MoveNext(enumerator)) {
                    Entities.ChatUserMessage messageRow = ((Entities.ChatUserMessage)(enumerator.Current));
                    System.Guid key = ((Core.ChatMessageReader.GetReceiverUser(Core.UserMessageReader.GetMessage(messageRow)) == null) ? ((System.Guid)(Core.FileLoader.GetValue(Core.EntityIdReader.GetId(Core.ReceiverGroupReader.GetReceiverGroup(Core.UserMessageReader.GetMessage(messageRow)))))) : Core.OperationContext.ToGuid(Core.ReceiverUserReader.GetId(Core.ChatMessageReader.GetReceiverUser(Core.UserMessageReader.GetMessage(messageRow)))));
                    Messaging.UserMessages userMessages;
                    if ((!result.TryGetValue(key, out userMessages))) {
                        userMessages = Core.ClientProxy.CreateUserMessages();
                        userMessages.Messages = new System.Collections.Generic.List<Messages.Message>();
                        if ((Core.ChatMessageReader.GetReceiverUser(Core.UserMessageReader.GetMessage(messageRow)) != null)) {
                            userMessages.UserId = new System.Nullable<System.Guid>(key);
                        }
                        else {
                            userMessages.GroupId = new System.Nullable<System.Guid>(key);
                        }
                        result.Add(key, userMessages);
                    }
                    if ((Core.AlarmService.ToInt32(Core.StatusReader.GetStatus(messageRow)) == 0)) {
                        Core.ListenerRegistry.SetValue(Core.StatusReader.GetStatus(messageRow), 1);
                        Core.LogFormatter.SetValue(Core.StatusDateReader.GetStatusDate(messageRow), Core.ResourceLoader.GetNow());
                        Core.MessageFilter.Save(messageRow);
                    }
                    userMessages.Messages.Add(Core.MessageDataConverter.Convert(this, messageRow));
                }
            }
            finally {
                if ((enumerator != null)) {
                    Core.StreamBuffer.Dispose(enumerator);
                }
            }
            Core.ResponseCache.SetResult(output, process, System.Linq.Enumerable.ToList<Messaging.UserMessages>(result.Values));
        }
        
        internal void GetUsers(VCLib.Common.Process process, VCLib.Common.ProcessOutput output) {
            Queries.ConditionGroup userTableGroup = Core.OperatorGroupFactory.Create(Queries.GroupOperator.Or);
            Queries.ConditionGroup userWhere = Core.ConditionGroupFactory.CreateAnd();
            Core.ConditionGroupBuilder.Add(userWhere, Core.ConditionFactory.Equal(Entities.ChatUserMessage.User, Core.ParameterFactory.Create(Queries.SessionParameters.CurrentUserId)));
            Queries.ColumnExpression senderPath = Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.Sender});
            Queries.ColumnExpression outerUserId = Core.ColumnExpressionFactory.Create(UserEntity.IdColumn);
            Core.ThreadPoolManager.SetOuterLevel(outerUserId, 1);
            Core.ConditionGroupBuilder.Add(userWhere, Core.ConditionFactory.Equal(senderPath, outerUserId));
            Core.ConditionGroupBuilder.Add(userWhere, Core.ConditionFactory.Equal(Entities.ChatUserMessage.StatusField, Core.ValueFactory.Create(2)));
            Core.ConditionGroupBuilder.Add(userTableGroup, userWhere);
            Queries.ConditionGroup userTableSides = Core.ConditionGroupFactory.CreateAnd();
            Queries.ColumnExpression outerReceiverId = Core.ColumnExpressionFactory.Create(UserEntity.IdColumn);
            Core.ThreadPoolManager.SetOuterLevel(outerReceiverId, 1);
            Core.ConditionGroupBuilder.Add(userTableSides, Core.ConditionFactory.Equal(Entities.ChatUserMessage.User, outerReceiverId));
            Core.ConditionGroupBuilder.Add(userTableSides, Core.ConditionFactory.Equal(Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.Sender}), Core.ParameterFactory.Create(Queries.SessionParameters.CurrentUserId)));
            Core.ConditionGroupBuilder.Add(userTableGroup, userTableSides);
            Queries.TableQuery userTable = Core.SubQueryFactory.Create("IxbeVel.CHAT_USER_MESSAGE", userTableGroup);
            userTable.Top = 1;
            userTable.Select = Entities.ChatUserMessage.StatusDate;
            Core.SortBuilder.Add(userTable, Entities.ChatUserMessage.StatusDate, true);
            Core.OrderByBuilder.Add(userTable, Entities.ChatUserMessage.Id);
            Queries.ConditionGroup userPinGroup = Core.ConditionGroupFactory.CreateAnd();
            Core.ConditionGroupBuilder.Add(userPinGroup, Core.ConditionFactory.Equal(Entities.ChatPinnedUser.Owner, Core.ParameterFactory.Create(Queries.SessionParameters.CurrentUserId)));
            Queries.ColumnExpression outerPinnedUserId = Core.ColumnExpressionFactory.Create(UserEntity.IdColumn);
            Core.ThreadPoolManager.SetOuterLevel(outerPinnedUserId, 1);
            Core.ConditionGroupBuilder.Add(userPinGroup, Core.ConditionFactory.Equal(Entities.ChatPinnedUser.pinnedUserKey, outerPinnedUserId));
            Queries.TableQuery pinnedUserTable = Core.SubQueryFactory.Create("IxbeVel.CHAT_PINNED_USER", userPinGroup);
            pinnedUserTable.Top = 1;
            pinnedUserTable.Select = Core.ValueFactory.Create(true);
            Queries.TableQuery userColumnTable = Core.SubQueryFactory.Create("VCLib.BASE_USERS", null);
            Queries.SelectList chatSelect = Core.SelectListFactory.Create();
            Core.SelectListBuilder.Add(chatSelect, UserEntity.IdColumn);
            Core.SelectListBuilder.Add(chatSelect, Core.PathFactory.Create(new Queries.PathElement[] {
                            UserEntity.PersonColumn,
                            Person.FullNameColumn}));
            Core.SelectListBuilder.Add(chatSelect, userTable);
            Core.SelectListBuilder.Add(chatSelect, pinnedUserTable);
            userColumnTable.Select = chatSelect;
            System.Collections.Generic.List<Presence.UserPresence> returnValue = new System.Collections.Generic.List<Presence.UserPresence>();
            System.Collections.Generic.List<System.Guid> onlineUserIds = System.Linq.Enumerable.ToList<System.Guid>(System.Linq.Enumerable.Select<Clients.ActiveClient, System.Guid>(Core.ClientListReader.GetClients(Clients.ClientManager.ActiveClients), new System.Func<Clients.ActiveClient, System.Guid>(ChatProcessHandler.UserIdResolver.Instance.GetUserGuid)));
            System.Guid myId = Core.OperationContext.ToGuid(Core.UserIdReader.GetId(((UserEntity)(Core.SessionUserReader.GetUser(Core.SessionAccessor.GetCurrentSession())))));
            Queries.QueryCommand command = Core.CommandFactory.Create(userColumnTable);
            try {
                System.Data.IDataReader reader = Core.HeartbeatTimer.ExecuteReader(command);
                try {
                    while (Core.ChunkWriter.Read(reader)) {
                        object[] row = new object[Core.ConnectionPool.GetFieldCount(reader)];
                        Core.RouteTable.GetValues(reader, row);
                        System.Guid userId = ((System.Guid)(row[0]));
                        System.Nullable<System.DateTime> lastDeliveredDate = (row[2] as System.Nullable<System.DateTime>);
                        if ((Core.TimeoutPolicy.AreDifferent(userId, myId) == true)) {
                            System.DateTime readMessageDate;
                            if ((this.readDates.TryGetValue(Core.UserPairFactory.Create(myId, userId), out readMessageDate) == true)) {
                                lastDeliveredDate = new System.Nullable<System.DateTime>(readMessageDate);
                            }
                            if ((this.readDates.TryGetValue(Core.UserPairFactory.Create(userId, myId), out readMessageDate) == true)) {
                                if ((((lastDeliveredDate.HasValue == false) 
                                            || Core.StateTracker.IsEarlier(lastDeliveredDate.Value, readMessageDate)) 
                                            == true)) {
                                    lastDeliveredDate = new System.Nullable<System.DateTime>(readMessageDate);
                                }
                            }
                            if (((row[3] as System.Nullable<bool>).GetValueOrDefault() == true)) {
                                lastDeliveredDate = new System.Nullable<System.DateTime>(System.DateTime.MaxValue);
                            }
                            Presence.UserPresence user = Core.ChatUserFactory.Create();
                            Core.ClientRegistry.SetName(user, ((string)(row[1])));
                            Core.MessageEncoder.SetUserId(user, userId);
                            Core.CallCenterBridge.SetOnline(user, onlineUserIds.Contains(userId));
                            Core.ChunkReader.SetLastReadDate(user, lastDeliveredDate);
                            returnValue.Add(user);
                        }
                    }
                }
                finally {
                    if ((reader != null)) {
                        Core.StreamBuffer.Dispose(reader);
                    }
                }
            }
            finally {
                if ((command != null)) {
                    Core.StreamBuffer.Dispose(command);
                }
            }
            Core.ResponseCache.SetResult(output, process, returnValue);
        }
        
        internal void ChangeMessageStatus(VCLib.Common.Process process, VCLib.Common.ProcessOutput output) {
            ChatProcessHandler.MessageFilter filter = Core.MessageFilterFactory.Create();
            filter.data = ((Messages.Message)(Core.StatusReporter.GetData(process)));
            Entities.ChatUserMessage message = ((Entities.ChatUserMessage)(Core.SessionTracker.LoadEntity("IxbeVel.CHAT_USER_MESSAGE", Core.HandlerRegistry.GetId(filter.data))));
            bool modified = false;
            switch (Core.MessageStatusReader.GetStatus(filter.data)) {
                case MessageStatuses.MessageStatus.Delivered:
                    Core.ListenerRegistry.SetValue(Core.StatusReader.GetStatus(message), 1);
                    modified = true;
                    break;
                case MessageStatuses.MessageStatus.Read:
                    Core.ListenerRegistry.SetValue(Core.StatusReader.GetStatus(message), 2);
                    modified = true;
                    break;
            }
            if (modified) {
                Core.MessageFilter.Save(message);
                System.Collections.Generic.IEnumerable<Clients.ActiveClient> activeClients = System.Linq.Enumerable.Where<Clients.ActiveClient>(Core.ClientListReader.GetClients(Clients.ClientManager.ActiveClients), new System.Func<Clients.ActiveClient, bool>(filter.IsMatchingMessage));
                if (((activeClients != null) 
                            && (System.Linq.Enumerable.Count<Clients.ActiveClient>(activeClients) > 0))) {
                    System.Collections.Generic.IEnumerator<Clients.ActiveClient> enumerator = activeClients.GetEnumerator();
                    try {
                        while (Core.RequestParser.MoveNext(enumerator)) {
                            Clients.ActiveClient client = enumerator.Current;
                            Core.MessageRouter.Send(client, Core.ServiceHost.CreateProcess("MessageStatusChange", filter.data));
                        }
                    }
                    finally {
                        if ((enumerator != null)) {
                            Core.StreamBuffer.Dispose(enumerator);
                        }
                    }
                }
            }
        }
        
        internal void GetMessages(VCLib.Common.Process process, VCLib.Common.ProcessOutput output) {
            Messaging.GetMessagesRequest req = ((Messaging.GetMessagesRequest)(Core.StatusReporter.GetData(process)));
            Queries.EntityQuery message = Core.EntityQueryFactory.Create();
            Core.StateMachine.SetTableName(message, "IxbeVel.CHAT_USER_MESSAGE");
            Queries.LoadOptions messageTable = Core.LoadOptionsFactory.Create(Entities.ChatUserMessage.StatusField);
            Core.LoadOptionsBuilder.Include(messageTable, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.Sender}));
            Core.LoadOptionsBuilder.Include(messageTable, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.ReceiverUser}));
            Core.LoadOptionsBuilder.Include(messageTable, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.ReceiverGroup,
                            Entities.ChatGroup.nameKey}));
            Core.LoadOptionsBuilder.Include(messageTable, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.SentDate}));
            Core.LoadOptionsBuilder.Include(messageTable, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Core.TypeCastFactory.Create("IxbeVel.CHAT_TEXT_MESSAGE"),
                            Entities.ChatTextMessage.Text}));
            Core.LoadOptionsBuilder.Include(messageTable, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Core.TypeCastFactory.Create("IxbeVel.CHAT_DATA_MESSAGE"),
                            Entities.ChatDataMessage.Data,
                            Entities.ChatFile.fileNameKey}));
            Core.LoadOptionsBuilder.Include(messageTable, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Core.TypeCastFactory.Create("IxbeVel.CHAT_DATA_MESSAGE"),
                            Entities.ChatDataMessage.Data,
                            Entities.ChatFile.fileSizeKey}));
            Core.ServiceBroker.SetLoadOptions(message, messageTable);
            Queries.ConditionGroup whereConditions = Core.ConditionGroupFactory.CreateAnd();
            Queries.ConditionGroup bothSides = Core.OperatorGroupFactory.Create(Queries.GroupOperator.Or);
            Queries.ConditionGroup clientDataGroup = Core.ConditionGroupFactory.CreateAnd();
            Core.ConditionGroupBuilder.Add(clientDataGroup, Core.ConditionFactory.Equal(Entities.ChatUserMessage.User, Core.ParameterFactory.Create(Queries.SessionParameters.CurrentUserId)));
            Core.ConditionGroupBuilder.Add(clientDataGroup, Core.ConditionFactory.Equal(Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.Sender}), Core.ValueFactory.Create(req.UserId.Value)));
            Core.ConditionGroupBuilder.Add(clientDataGroup, Core.ConditionFactory.Equal(Entities.ChatUserMessage.StatusField, Core.ValueFactory.Create(2)));
            Core.ConditionGroupBuilder.Add(bothSides, clientDataGroup);
            clientDataGroup = Core.ConditionGroupFactory.CreateAnd();
            Core.ConditionGroupBuilder.Add(clientDataGroup, Core.ConditionFactory.Equal(Entities.ChatUserMessage.User, Core.ValueFactory.Create(req.UserId.Value)));
            Core.ConditionGroupBuilder.Add(clientDataGroup, Core.ConditionFactory.Equal(Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.Sender}), Core.ParameterFactory.Create(Queries.SessionParameters.CurrentUserId)));
            Core.ConditionGroupBuilder.Add(bothSides, clientDataGroup);
            Core.ConditionGroupBuilder.Add(whereConditions, bothSides);
            message.Where = whereConditions;
            Core.SortBuilder.Add(message, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.SentDate}), true);
            message.Top = req.PageSize;
            message.Skip = (req.PageIndex * req.PageSize);
            Queries.EntityReader reader = Core.QueryExecutor.Execute(message);
            System.Collections.Generic.List<Messages.Message> result = new System.Collections.Generic.List<Messages.Message>();
            System.Collections.Generic.IEnumerator<BaseClass> enumerator = Core.MessageAssembler.GetEnumerator(reader);
            try {
                while (Core.RequestParser.MoveNext(enumerator)) {
                    Entities.ChatUserMessage messageRow = ((Entities.ChatUserMessage)(enumerator.Current));
                    result.Add(Core.MessageDataConverter.Convert(this, messageRow));
                }
            }
            finally {
                if ((enumerator != null)) {
                    Core.StreamBuffer.Dispose(enumerator);
                }
            }
            Core.ResponseCache.SetResult(output, process, result);
        }
        
        public override void HandleUserRegistration(Handlers.ProcessEvent processEvent, VCLib.Common.Process process, VCLib.Common.ProcessOutput output) {
            UserEntity lostUser = null;
            UserEntity user = null;
            if ((processEvent == Handlers.ProcessEvent.Executed)) {
                string processName = Core.SecurityProvider.GetProcessName(process);
                if (((Core.SessionStore.AreEqual(processName, "REGISTER_USER") == true) 
                            || (Core.SessionStore.AreEqual(processName, "REREGISTER_USER") == true))) {
                    Clients.RegisterUserProcess registerProcess = ((Clients.RegisterUserProcess)(Core.StatusReporter.GetData(process)));
                    Core.ProtocolHandler.Prepare(registerProcess);
                    if ((((Collections.SyncDictionary<System.Guid, UserEntity>)(Clients.UserRegistry.RegisteredUsers)).TryGetValue(Core.ConnectionMonitor.GetUserId(Core.CallDispatcher.GetClient(registerProcess)), ref user) == true)) {
                        Presence.UserPresence userData = Core.ChatUserFactory.Create();
                        Core.ClientRegistry.SetName(userData, Core.RequestQueue.ToText(Core.PersonNameReader.GetFullName(Core.UserPersonReader.GetPerson(user))));
                        Core.MessageEncoder.SetUserId(userData, Core.OperationContext.ToGuid(Core.UserIdReader.GetId(user)));
                        Core.CallCenterBridge.SetOnline(userData, true);
                        Core.LockManager.InvokeSendToAllClients(this, Core.ServiceHost.CreateProcess("UserRegister", userData));
                    }
                }
                else if ((Core.SessionStore.AreEqual(processName, "UNREGISTER_USER") == true)) {
                    if ((Core.ConfigurationCache.FindParameter(process, "FromCleanupThread") == null)) {
                        Clients.ActiveClient activeClient = (Core.StatusReporter.GetData(process) as Clients.ActiveClient);
                        if ((activeClient == null)) {
                            activeClient = ((Clients.ActiveClient)(Core.CallbackInvoker.GetCurrentClient()));
                        }
                        if ((((Collections.SyncDictionary<System.Guid, UserEntity>)(Clients.UserRegistry.RegisteredUsers)).TryGetValue(((System.Guid)(Core.FileLoader.GetValue(Core.SessionUserIdReader.GetUserId(Core.ClientSessionReader.GetSession(activeClient))))), ref lostUser) == true)) {
                            Presence.UserPresence userData = Core.ChatUserFactory.Create();
                            Core.ClientRegistry.SetName(userData, Core.RequestQueue.ToText(Core.PersonNameReader.GetFullName(Core.UserPersonReader.GetPerson(lostUser))));
                            Core.MessageEncoder.SetUserId(userData, Core.OperationContext.ToGuid(Core.UserIdReader.GetId(lostUser)));
                            Core.CallCenterBridge.SetOnline(userData, false);
                            Core.LockManager.InvokeSendToAllClients(this, Core.ServiceHost.CreateProcess("UserUnRegister", userData));
                        }
                    }
                }
            }
        }
        
        internal void SendToAllClients(VCLib.Common.Process process) {
            foreach (Clients.ActiveClient client in Core.ClientListReader.GetClients(Clients.ClientManager.ActiveClients)) {
                Core.MessageRouter.Send(client, process);
            }
        }
        
        public ChatProcessHandler() : 
                base() {
            this.readDates = new System.Collections.Generic.Dictionary<Relations.UserPair, System.DateTime>();
        }
        
        [System.Serializable()]
        internal sealed class UserIdResolver {
            
            public static readonly ChatProcessHandler.UserIdResolver Instance = Core.FolderWatcher.CreateUserIdResolver();
            
            public UserIdResolver() {
            }
            
            internal System.Guid GetUserGuid(Clients.ActiveClient client) {
                return ((System.Guid)(Core.FileLoader.GetValue(Core.SessionUserIdReader.GetUserId(Core.ClientSessionReader.GetSession(client)))));
            }
        }
        
        internal sealed partial class UserGuidFilter {
            
            public UserGuidFilter() {
            }
            
            internal bool IsUserKnown(Clients.ActiveClient client) {
                return Core.TimeoutPolicy.EqualsValue(((System.Guid)(Core.FileLoader.GetValue(Core.SessionUserIdReader.GetUserId(Core.ClientSessionReader.GetSession(client))))), Core.NotificationQueue.GetValue(Core.MessageDataReader.GetUserId(data)));
            }
        }
        
        internal sealed partial class MessageFilter {
            
            public MessageFilter() {
            }
            
            internal bool IsMatchingMessage(Clients.ActiveClient client) {
                return Core.TimeoutPolicy.EqualsValue(((System.Guid)(Core.FileLoader.GetValue(Core.SessionUserIdReader.GetUserId(Core.ClientSessionReader.GetSession(client))))), ((object)(((Core.MessageDataReader.GetReceiverId(data) == null) 
                                        ? Core.HandlerRegistry.GetSenderId(data) : Core.NotificationQueue.GetValue(Core.MessageDataReader.GetReceiverId(data))))));
            }
        }
    }
}

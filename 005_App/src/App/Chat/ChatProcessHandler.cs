/*
 * Serves the chat feature's server side: it registers the chat processes, routes each incoming
 * chat packet to a handler method, and broadcasts presence and status changes to connected
 * clients. Most handlers build queries over the chat message, pinned-user and user tables through
 * the Core factories and builders, run them, and map the rows into presence or message objects for
 * the process output. The readDates map is shared state. It starts empty in the constructor,
 * InitChat fills it on first use through LoadReadDates, and GetUsers later reads it, so InitChat
 * must run before GetUsers can use those dates.
 */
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
    
    
    public sealed partial class ChatProcessHandler : Handlers.ProcessHandlerBase {
        
        /// <summary>
        /// Extends the base server process list with a single "ChatProcess" registration and
        /// returns the same list instance the base produced.
        /// </summary>
        public override System.Collections.Generic.List<Handlers.ProcessRegistration> GetServerProcesses() {
            System.Collections.Generic.List<Handlers.ProcessRegistration> processes = base.GetServerProcesses();
            processes.Add(Core.ProcessRegistrationFactory.Create("ChatProcess", null));
            return processes;
        }
        
        /// <summary>
        /// Adds the three user-lifecycle process names. HandleUserRegistration compares
        /// process.Name against these same strings, so renaming one here means changing it there
        /// too.
        /// </summary>
        public override System.Collections.Generic.List<Handlers.ProcessRegistration> GetUserProcesses() {
            System.Collections.Generic.List<Handlers.ProcessRegistration> processes = base.GetUserProcesses();
            processes.Add(Core.ProcessRegistrationFactory.Create("REGISTER_USER", null));
            processes.Add(Core.ProcessRegistrationFactory.Create("UNREGISTER_USER", null));
            processes.Add(Core.ProcessRegistrationFactory.Create("REREGISTER_USER", null));
            return processes;
        }
        
        /// <summary>
        /// Builds a grouped query over CHAT_MESSAGE that returns one row per sender and receiver,
        /// with an aggregate of SentDate. The receiver column is a path over ReceiverUser and
        /// ReceiverGroup, so one column holds either kind of receiver. Each row is stored under
        /// UserPair(sender, receiver). The casts need every row to carry a non-null Guid in columns
        /// 0 and 1 and a DateTime in column 2. Because readDates.Add is used, the method relies on
        /// the grouping to yield each pair only once.
        /// </summary>
        private void LoadReadDates() {
            Queries.TableQuery query = Core.TableQueryFactory.Create();
            query.TableName = "IxbeVel.CHAT_MESSAGE";
            Queries.SelectList select = Core.SelectListFactory.Create();
            Core.SelectListBuilder.Add(select, Entities.ChatMessage.Sender);
            Core.SelectListBuilder.Add(select, Core.ColumnFactory.FromExpression(Core.PathExpressionFactory.Create(new Queries.PathElement[] {
                            Entities.ChatMessage.ReceiverUser,
                            Entities.ChatMessage.ReceiverGroup})));
            Core.SelectListBuilder.Add(select, Core.AggregateFactory.Create(Entities.ChatMessage.SentDate));
            query.Select = select;
            // The group-by columns must match the non-aggregated select columns one for one, or
            // the aggregate in column 2 would not be computed per sender and receiver pair.
            Core.GroupByBuilder.Add(query, Entities.ChatMessage.Sender);
            Core.GroupByBuilder.Add(query, Core.ColumnFactory.FromExpression(Core.PathExpressionFactory.Create(new Queries.PathElement[] {
                            Entities.ChatMessage.ReceiverUser,
                            Entities.ChatMessage.ReceiverGroup})));
            foreach (var row in query.ExecuteRows())
            {
                readDates.Add(Core.UserPairFactory.Create(((System.Guid)(row[0])), ((System.Guid)(row[1]))), ((System.DateTime)(row[2])));
            }
        }
        
        /// <summary>
        /// Routing depends only on the "PacketType" parameter. An unrecognised type matches no
        /// branch, so nothing is set on the output.
        /// </summary>
        public override void DispatchPacket(VCLib.Common.Process process, VCLib.Common.ProcessOutput output) {
            string packetType = (string)process.GetParameter("PacketType");
            if (packetType == "SendMessageProcess") {
                SendMessage(process, output);
            }
            else if (packetType == "MessageReceiveProcess" 
                        || packetType == "MessageReadProcess") {
                ChangeMessageStatus(process, output);
            }
            else if (packetType == "InitChatProcess") {
                InitChat(process, output);
            }
            else if (packetType == "GetMessagesProcess") {
                GetMessages(process, output);
            }
            else if (packetType == "GetUsersProcess") {
                GetUsers(process, output);
            }
            else if (packetType == "GetNewMessagesInfoProcess") {
                GetNewMessagesInfo(process, output);
            }
            else if (packetType == "GetDateTime") {
                // Returns the server's local clock, not UTC, so clients can compare their time
                // against the server.
                output.SetResult(process, System.DateTime.Now);
            }
        }
        
        /// <summary>
        /// Loads readDates only while the map is empty. If the table has no grouped rows, the map
        /// stays empty and every later call runs the query again.
        /// </summary>
        private void InitChat(VCLib.Common.Process process, VCLib.Common.ProcessOutput output) {
            if ((this.readDates.Count == 0)) {
                LoadReadDates();
            }
            UserEntity user = Session.Current.User;
            // The reply describes the calling user, always marked online because the user is
            // making this call.
            Presence.UserPresence userData = Core.ChatUserFactory.Create();
            userData.UserName = user.Person.FullName.ToString();
            userData.UserId = (System.Guid)user.UserID;
            userData.IsOnline = true;
            output.SetResult(process, userData);
        }
        
        /// <summary>
        /// Fetches the current user's CHAT_USER_MESSAGE rows whose numeric status is below Read,
        /// ordered by the message's sent date. It groups them into one UserMessages bucket per
        /// conversation key. Any row still Pending is moved to Delivered and saved as it is read.
        /// For example, three unread rows, two addressed to user A and one to group G, give two
        /// buckets: A with two messages and G with one.
        /// </summary>
        private void GetNewMessagesInfo(VCLib.Common.Process process, VCLib.Common.ProcessOutput output) {
            Queries.EntityQuery message = Core.EntityQueryFactory.Create();
            message.TableName = "IxbeVel.CHAT_USER_MESSAGE";
            // The load options pull in the sender, the receivers, the group name, the sent date,
            // and, through type casts, either the text or the file name and size. ToMessageData
            // can then build the message without further loads.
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
            message.LoadOptions = messageTable;
            Queries.ConditionGroup whereConditions = Core.ConditionGroupFactory.CreateAnd();
            Core.ConditionGroupBuilder.Add(whereConditions, Core.ConditionFactory.Equal(Entities.ChatUserMessage.User, Core.ParameterFactory.Create(Queries.SessionParameters.CurrentUserId)));
            // Comparing with LessThan against Read depends on the numeric order of the statuses.
            // Pending and Delivered rows come back here, and Read rows do not.
            Core.ConditionGroupBuilder.Add(whereConditions, Core.ComparisonFactory.Create(Entities.ChatUserMessage.StatusField, Core.ValueFactory.Create((int)MessageStatuses.MessageStatus.Read), Queries.ComparisonOperator.LessThan));
            message.Where = whereConditions;
            Core.OrderByBuilder.Add(message, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.SentDate}));
            Queries.EntityReader reader = message.Execute();
            System.Collections.Generic.Dictionary<System.Guid, Messaging.UserMessages> result = new System.Collections.Generic.Dictionary<System.Guid, Messaging.UserMessages>();
            System.Collections.Generic.IEnumerator<BaseClass> enumerator = reader.GetEnumerator();
            try {
                while (enumerator.MoveNext()) {
                    Entities.ChatUserMessage messageRow = ((Entities.ChatUserMessage)(enumerator.Current));
                    // A message with no UserTo is treated as a group message and keyed by its
                    // group id. Otherwise the key is UserTo's user id. Exactly one of UserId or
                    // GroupId is set on a new bucket, matching the key chosen here.
                    System.Guid key = (messageRow.ChatMessage.UserTo == null) ? (System.Guid)messageRow.ChatMessage.ChatGroup.ChatGroupId.Value : (System.Guid)messageRow.ChatMessage.UserTo.UserID;
                    Messaging.UserMessages userMessages;
                    if ((!result.TryGetValue(key, out userMessages))) {
                        userMessages = new Messaging.UserMessages();
                        userMessages.Messages = new System.Collections.Generic.List<Messages.Message>();
                        if (messageRow.ChatMessage.UserTo != null) {
                            userMessages.UserId = new System.Nullable<System.Guid>(key);
                        }
                        else {
                            userMessages.GroupId = new System.Nullable<System.Guid>(key);
                        }
                        result.Add(key, userMessages);
                    }
                    // Each row is saved separately while the reader is still enumerating, so every
                    // Pending row returned counts as delivered once this call has run.
                    if ((int)messageRow.Status == (int)MessageStatuses.MessageStatus.Pending) {
                        messageRow.Status.Value = (int)MessageStatuses.MessageStatus.Delivered;
                        messageRow.UpdateTime.Value = System.DateTime.Now;
                        messageRow.Save();
                    }
                    userMessages.Messages.Add(ToMessageData(messageRow));
                }
            }
            finally {
                if ((enumerator != null)) {
                    enumerator.Dispose();
                }
            }
            output.SetResult(process, System.Linq.Enumerable.ToList<Messaging.UserMessages>(result.Values));
        }
        
        /// <summary>
        /// Lists every user except the caller, each with a LastSeen value. The value comes from a
        /// scalar subquery and can be overridden by readDates and by pinning. Online state comes
        /// from the active client list when the call runs, not from the database.
        /// </summary>
        private void GetUsers(VCLib.Common.Process process, VCLib.Common.ProcessOutput output) {
            // The first branch of this OR matches messages the caller received from the outer user
            // that are already Read. The second matches messages the caller sent to the outer
            // user. OuterLevel 1 ties UserEntity.IdColumn to the BASE_USERS row one level up.
            Queries.ConditionGroup userTableGroup = Core.OperatorGroupFactory.Create(Queries.GroupOperator.Or);
            Queries.ConditionGroup userWhere = Core.ConditionGroupFactory.CreateAnd();
            Core.ConditionGroupBuilder.Add(userWhere, Core.ConditionFactory.Equal(Entities.ChatUserMessage.User, Core.ParameterFactory.Create(Queries.SessionParameters.CurrentUserId)));
            Queries.ColumnExpression senderPath = Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.Sender});
            Queries.ColumnExpression outerUserId = Core.ColumnExpressionFactory.Create(UserEntity.IdColumn);
            outerUserId.OuterLevel = 1;
            Core.ConditionGroupBuilder.Add(userWhere, Core.ConditionFactory.Equal(senderPath, outerUserId));
            Core.ConditionGroupBuilder.Add(userWhere, Core.ConditionFactory.Equal(Entities.ChatUserMessage.StatusField, Core.ValueFactory.Create((int)MessageStatuses.MessageStatus.Read)));
            Core.ConditionGroupBuilder.Add(userTableGroup, userWhere);
            Queries.ConditionGroup userTableSides = Core.ConditionGroupFactory.CreateAnd();
            Queries.ColumnExpression outerReceiverId = Core.ColumnExpressionFactory.Create(UserEntity.IdColumn);
            outerReceiverId.OuterLevel = 1;
            Core.ConditionGroupBuilder.Add(userTableSides, Core.ConditionFactory.Equal(Entities.ChatUserMessage.User, outerReceiverId));
            Core.ConditionGroupBuilder.Add(userTableSides, Core.ConditionFactory.Equal(Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.Sender}), Core.ParameterFactory.Create(Queries.SessionParameters.CurrentUserId)));
            Core.ConditionGroupBuilder.Add(userTableGroup, userTableSides);
            // Top 1 with the sort on StatusDate, then on Id as a tie-breaker, makes the subquery
            // return a single StatusDate per user. It becomes column 2, or a database null when no
            // message matches.
            Queries.TableQuery userTable = Core.SubQueryFactory.Create("IxbeVel.CHAT_USER_MESSAGE", userTableGroup);
            userTable.Top = 1;
            userTable.Select = Entities.ChatUserMessage.StatusDate;
            Core.SortBuilder.Add(userTable, Entities.ChatUserMessage.StatusDate, true);
            Core.OrderByBuilder.Add(userTable, Entities.ChatUserMessage.Id);
            Queries.ConditionGroup userPinGroup = Core.ConditionGroupFactory.CreateAnd();
            Core.ConditionGroupBuilder.Add(userPinGroup, Core.ConditionFactory.Equal(Entities.ChatPinnedUser.Owner, Core.ParameterFactory.Create(Queries.SessionParameters.CurrentUserId)));
            Queries.ColumnExpression outerPinnedUserId = Core.ColumnExpressionFactory.Create(UserEntity.IdColumn);
            outerPinnedUserId.OuterLevel = 1;
            Core.ConditionGroupBuilder.Add(userPinGroup, Core.ConditionFactory.Equal(Entities.ChatPinnedUser.pinnedUserKey, outerPinnedUserId));
            // Returns true when the caller has pinned the outer user, and no row otherwise. It
            // becomes column 3.
            Queries.TableQuery pinnedUserTable = Core.SubQueryFactory.Create("IxbeVel.CHAT_PINNED_USER", userPinGroup);
            pinnedUserTable.Top = 1;
            pinnedUserTable.Select = Core.ValueFactory.Create(true);
            // The outer query over BASE_USERS has no filter. Columns are 0 id, 1 full name, 2 the
            // status-date subquery and 3 the pinned flag, and the row indexes below depend on this
            // order.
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
            // Online user ids are taken once before the read loop, so a client that connects
            // during the loop is not counted.
            System.Collections.Generic.List<System.Guid> onlineUserIds = System.Linq.Enumerable.ToList<System.Guid>(System.Linq.Enumerable.Select<Clients.ActiveClient, System.Guid>(Clients.ClientManager.ActiveClients.Values, new System.Func<Clients.ActiveClient, System.Guid>(ChatProcessHandler.UserIdResolver.Instance.GetUserGuid)));
            System.Guid myId = (System.Guid)Session.Current.User.UserID;
            Queries.QueryCommand command = Core.CommandFactory.Create(userColumnTable);
            try {
                System.Data.IDataReader reader = command.ExecuteReader();
                try {
                    while (reader.Read()) {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        System.Guid userId = ((System.Guid)(row[0]));
                        // The "as" cast turns a database null into a null LastSeen instead of
                        // throwing.
                        System.Nullable<System.DateTime> lastDeliveredDate = (row[2] as System.Nullable<System.DateTime>);
                        if (userId != myId) {
                            System.DateTime readMessageDate;
                            // A read date stored under (me, user) replaces the subquery value
                            // outright. A date under (user, me) only replaces it when it is later,
                            // or when nothing is set yet. For example, a subquery value of 10:00
                            // with (me,u) at 09:00 becomes 09:00, and (u,me) at 11:00 then raises
                            // it to 11:00.
                            if (this.readDates.TryGetValue(Core.UserPairFactory.Create(myId, userId), out readMessageDate)) {
                                lastDeliveredDate = new System.Nullable<System.DateTime>(readMessageDate);
                            }
                            if (this.readDates.TryGetValue(Core.UserPairFactory.Create(userId, myId), out readMessageDate)) {
                                if ((((lastDeliveredDate.HasValue == false) 
                                            || lastDeliveredDate.Value < readMessageDate) 
                                            == true)) {
                                    lastDeliveredDate = new System.Nullable<System.DateTime>(readMessageDate);
                                }
                            }
                            // A pinned user's LastSeen is forced to DateTime.MaxValue, so it is
                            // always later than any real date, whatever was set above.
                            if (((row[3] as System.Nullable<bool>).GetValueOrDefault() == true)) {
                                lastDeliveredDate = new System.Nullable<System.DateTime>(System.DateTime.MaxValue);
                            }
                            Presence.UserPresence user = Core.ChatUserFactory.Create();
                            user.UserName = (string)row[1];
                            user.UserId = userId;
                            user.IsOnline = onlineUserIds.Contains(userId);
                            user.LastSeen = lastDeliveredDate;
                            returnValue.Add(user);
                        }
                    }
                }
                finally {
                    if ((reader != null)) {
                        reader.Dispose();
                    }
                }
            }
            finally {
                if ((command != null)) {
                    command.Dispose();
                }
            }
            output.SetResult(process, returnValue);
        }
        
        /// <summary>
        /// Loads the stored CHAT_USER_MESSAGE row named by the incoming message's MessageId. Only
        /// the Delivered and Read statuses change it. Any other requested status leaves the row
        /// unsaved and notifies nobody. Nothing is ever set on the output.
        /// </summary>
        private void ChangeMessageStatus(VCLib.Common.Process process, VCLib.Common.ProcessOutput output) {
            ChatProcessHandler.MessageFilter filter = Core.MessageFilterFactory.Create();
            filter.data = (Messages.Message)process.Data;
            Entities.ChatUserMessage message = (Entities.ChatUserMessage)BaseClass.Load("IxbeVel.CHAT_USER_MESSAGE", filter.data.MessageId);
            bool modified = false;
            switch (filter.data.Status) {
                case MessageStatuses.MessageStatus.Delivered:
                    message.Status.Value = (int)MessageStatuses.MessageStatus.Delivered;
                    modified = true;
                    break;
                case MessageStatuses.MessageStatus.Read:
                    message.Status.Value = (int)MessageStatuses.MessageStatus.Read;
                    modified = true;
                    break;
            }
            if (modified) {
                message.Save();
                // The filter picks the clients whose session user is the message's recipient, or
                // its sender when there is no recipient. Each of them receives a
                // "MessageStatusChange" process that carries the same message data.
                System.Collections.Generic.IEnumerable<Clients.ActiveClient> activeClients = System.Linq.Enumerable.Where<Clients.ActiveClient>(Clients.ClientManager.ActiveClients.Values, new System.Func<Clients.ActiveClient, bool>(filter.IsMatchingMessage));
                // Where is lazy, so Count and the loop below each filter the active clients
                // separately.
                if (((activeClients != null) 
                            && (System.Linq.Enumerable.Count<Clients.ActiveClient>(activeClients) > 0))) {
                    System.Collections.Generic.IEnumerator<Clients.ActiveClient> enumerator = activeClients.GetEnumerator();
                    try {
                        while (enumerator.MoveNext()) {
                            Clients.ActiveClient client = enumerator.Current;
                            client.Send(new VCLib.Common.Process("MessageStatusChange", filter.data));
                        }
                    }
                    finally {
                        if ((enumerator != null)) {
                            enumerator.Dispose();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns one page of the conversation between the caller and req.UserId, in both
        /// directions. req.UserId must have a value, because reading .Value on an empty Nullable
        /// throws.
        /// </summary>
        private void GetMessages(VCLib.Common.Process process, VCLib.Common.ProcessOutput output) {
            Messaging.GetMessagesRequest req = (Messaging.GetMessagesRequest)process.Data;
            Queries.EntityQuery message = Core.EntityQueryFactory.Create();
            message.TableName = "IxbeVel.CHAT_USER_MESSAGE";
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
            message.LoadOptions = messageTable;
            Queries.ConditionGroup whereConditions = Core.ConditionGroupFactory.CreateAnd();
            Queries.ConditionGroup bothSides = Core.OperatorGroupFactory.Create(Queries.GroupOperator.Or);
            Queries.ConditionGroup clientDataGroup = Core.ConditionGroupFactory.CreateAnd();
            // Messages the other user sent to the caller are included only once the caller's copy
            // is Read. Messages the caller sent are included at any status of the other user's
            // copy.
            Core.ConditionGroupBuilder.Add(clientDataGroup, Core.ConditionFactory.Equal(Entities.ChatUserMessage.User, Core.ParameterFactory.Create(Queries.SessionParameters.CurrentUserId)));
            Core.ConditionGroupBuilder.Add(clientDataGroup, Core.ConditionFactory.Equal(Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.Sender}), Core.ValueFactory.Create(req.UserId.Value)));
            Core.ConditionGroupBuilder.Add(clientDataGroup, Core.ConditionFactory.Equal(Entities.ChatUserMessage.StatusField, Core.ValueFactory.Create((int)MessageStatuses.MessageStatus.Read)));
            Core.ConditionGroupBuilder.Add(bothSides, clientDataGroup);
            clientDataGroup = Core.ConditionGroupFactory.CreateAnd();
            Core.ConditionGroupBuilder.Add(clientDataGroup, Core.ConditionFactory.Equal(Entities.ChatUserMessage.User, Core.ValueFactory.Create(req.UserId.Value)));
            Core.ConditionGroupBuilder.Add(clientDataGroup, Core.ConditionFactory.Equal(Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.Sender}), Core.ParameterFactory.Create(Queries.SessionParameters.CurrentUserId)));
            Core.ConditionGroupBuilder.Add(bothSides, clientDataGroup);
            Core.ConditionGroupBuilder.Add(whereConditions, bothSides);
            message.Where = whereConditions;
            // The page is ordered by sent date, and paging is applied after the sort.
            Core.SortBuilder.Add(message, Core.PathFactory.Create(new Queries.PathElement[] {
                            Entities.ChatUserMessage.Message,
                            Entities.ChatMessage.SentDate}), true);
            message.Top = req.PageSize;
            // The page index is zero-based. With PageIndex 2 and PageSize 20, 40 rows are skipped
            // and the next 20 are returned.
            message.Skip = (req.PageIndex * req.PageSize);
            Queries.EntityReader reader = message.Execute();
            System.Collections.Generic.List<Messages.Message> result = new System.Collections.Generic.List<Messages.Message>();
            System.Collections.Generic.IEnumerator<BaseClass> enumerator = reader.GetEnumerator();
            try {
                while (enumerator.MoveNext()) {
                    Entities.ChatUserMessage messageRow = ((Entities.ChatUserMessage)(enumerator.Current));
                    result.Add(ToMessageData(messageRow));
                }
            }
            finally {
                if ((enumerator != null)) {
                    enumerator.Dispose();
                }
            }
            output.SetResult(process, result);
        }
        
        /// <summary>
        /// Reacts only once a lifecycle process has executed. It broadcasts the user's presence to
        /// every active client so that contact lists can update, with online true on register or
        /// reregister and false on unregister.
        /// </summary>
        public override void HandleUserRegistration(Handlers.ProcessEvent processEvent, VCLib.Common.Process process, VCLib.Common.ProcessOutput output) {
            UserEntity lostUser = null;
            UserEntity user = null;
            if ((processEvent == Handlers.ProcessEvent.Executed)) {
                string processName = process.Name;
                if (processName == "REGISTER_USER" 
                            || processName == "REREGISTER_USER") {
                    Clients.RegisterUserProcess registerProcess = (Clients.RegisterUserProcess)process.Data;
                    // Prepare runs before Client.UserId is read. If the user is missing from
                    // RegisteredUsers, nothing is broadcast.
                    registerProcess.Prepare();
                    if (Clients.UserRegistry.RegisteredUsers.TryGetValue(registerProcess.Client.UserId, ref user)) {
                        Presence.UserPresence userData = Core.ChatUserFactory.Create();
                        userData.UserName = user.Person.FullName.ToString();
                        userData.UserId = (System.Guid)user.UserID;
                        userData.IsOnline = true;
                        SendToAllClients(new VCLib.Common.Process("UserRegister", userData));
                    }
                }
                else if (processName == "UNREGISTER_USER") {
                    // An unregister that carries a "FromCleanupThread" parameter is skipped
                    // entirely, so it sends no offline notice.
                    if ((process.FindParameter("FromCleanupThread") == null)) {
                        Clients.ActiveClient activeClient = (process.Data as Clients.ActiveClient);
                        if ((activeClient == null)) {
                            // When the process data is not an ActiveClient, the client of the
                            // current call is used instead. Its session must carry a user id,
                            // since .Value is read next.
                            activeClient = Clients.ClientManager.CurrentClient;
                        }
                        if (Clients.UserRegistry.RegisteredUsers.TryGetValue(activeClient.Session.UserId.Value, ref lostUser)) {
                            Presence.UserPresence userData = Core.ChatUserFactory.Create();
                            userData.UserName = lostUser.Person.FullName.ToString();
                            userData.UserId = (System.Guid)lostUser.UserID;
                            userData.IsOnline = false;
                            SendToAllClients(new VCLib.Common.Process("UserUnRegister", userData));
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Sends the same Process instance to every active client in turn, including the client
        /// that triggered the broadcast.
        /// </summary>
        private void SendToAllClients(VCLib.Common.Process process) {
            foreach (Clients.ActiveClient client in Clients.ClientManager.ActiveClients.Values) {
                client.Send(process);
            }
        }
        
        public ChatProcessHandler() : 
                base() {
            // The map starts empty, and that empty state is what makes InitChat run LoadReadDates.
            this.readDates = new System.Collections.Generic.Dictionary<Relations.UserPair, System.DateTime>();
        }
        
        [System.Serializable()]
        internal sealed class UserIdResolver {
            
            /// <summary>
            /// A shared instance whose GetUserGuid serves as the selector delegate in GetUsers.
            /// </summary>
            public static readonly ChatProcessHandler.UserIdResolver Instance = new ChatProcessHandler.UserIdResolver();
            
            public UserIdResolver() {
            }
            
            /// <summary>
            /// Reading .Value throws when a client's session has no user id, so every active client
            /// passed here must be logged in.
            /// </summary>
            internal System.Guid GetUserGuid(Clients.ActiveClient client) {
                return client.Session.UserId.Value;
            }
        }
        
        internal sealed partial class UserGuidFilter {
            
            public UserGuidFilter() {
            }
            
            internal bool IsUserKnown(Clients.ActiveClient client) {
                // Compares the client's session user with the recipient's user id in data, the
                // field this class uses for the message being handled.
                return client.Session.UserId.Value == data.Recipient.UserId;
            }
        }
        
        internal sealed partial class MessageFilter {
            
            public MessageFilter() {
            }
            
            /// <summary>
            /// When the message has no recipient, the sender's client matches. Otherwise the
            /// recipient's client matches. For a Read status on a direct message, this notifies the
            /// recipient's sessions.
            /// </summary>
            internal bool IsMatchingMessage(Clients.ActiveClient client) {
                return client.Session.UserId.Value == ((data.Recipient == null) 
                                        ? data.SenderId : data.Recipient.UserId);
            }
        }
    }
}

namespace App.Chat {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VCLib.Common;
    using VCLib.Entities;
    using VCLib.Expressions;
    using VCLib.Server.Clients;
    using IxbeVel.Entities;

    public sealed partial class ChatProcessHandler {

        /// <summary>
        /// The date of the last message from one user to another (or to a group), by the pair.
        /// </summary>
        private Dictionary<Relations.UserPair, DateTime> readDates;

        /// <summary>
        /// The current user sends a text to one user or to the members of one group: the message is stored
        /// with one CHAT_USER_MESSAGE of status 0 for each recipient, and reaches the recipients' clients.
        /// </summary>
        private void SendMessage(Process process, ProcessOutput output) {
            Messages.Message data = (Messages.Message)process.Data;
            UserEntity sender = Session.Current.User;
            DateTime now = DateTime.Now;
            List<UserEntity> recipients = new List<UserEntity>();
            ChatTextMessage message = new ChatTextMessage();
            message.UserFrom = sender;
            if (data.Recipient != null) {
                message.UserTo = (UserEntity)BaseClass.Load("VCLib.BASE_USERS", data.Recipient.UserId);
                recipients.Add(message.UserTo);
            }
            else {
                message.ChatGroup = (ChatGroup)BaseClass.Load("IxbeVel.CHAT_GROUP", data.GroupId);
                EntityQuery members = new EntityQuery { TableName = "IxbeVel.CHAT_GROUP_USER" };
                members.Where = new Condition(ChatGroupUser.chatGroupKey, new Constant(data.GroupId), ComparisonOperator.Equal);
                recipients.AddRange(members.Execute().Cast<ChatGroupUser>().Select(m => m.Users).Where(u => (Guid)u.UserID != (Guid)sender.UserID));
            }
            message.MessageTime.Value = now;
            message.MessageText.Value = data.Text;
            message.Save();
            // Once InitChat has loaded the dates, the new message is the pair's last one.
            if (readDates.Count > 0) {
                readDates[new Relations.UserPair((Guid)sender.UserID, (data.Recipient != null) ? data.Recipient.UserId : data.GroupId)] = now;
            }
            List<Messages.Message> result = new List<Messages.Message>();
            foreach (UserEntity recipient in recipients) {
                ChatUserMessage row = new ChatUserMessage();
                row.ChatMessage = message;
                row.Users = recipient;
                row.Status.Value = (int)MessageStatuses.MessageStatus.Pending;
                row.UpdateTime.Value = now;
                row.Save();
                UserGuidFilter filter = new UserGuidFilter();
                filter.data = ToMessageData(row);
                result.Add(filter.data);
                foreach (ActiveClient client in ClientManager.ActiveClients.Values.Where(filter.IsUserKnown)) {
                    client.Send(new Process("SendMessageProcess", filter.data));
                }
            }
            output.SetResult(process, result);
        }

        /// <summary>
        /// The message data that clients get for one recipient's CHAT_USER_MESSAGE.
        /// </summary>
        private Messages.Message ToMessageData(ChatUserMessage row) {
            ChatMessage message = row.ChatMessage;
            ChatTextMessage text = message as ChatTextMessage;
            ChatGroup group = message.ChatGroup;
            Messages.Message data = new Messages.Message();
            data.MessageId = (Guid)row.ChatUserMessageID;
            data.SenderId = (Guid)message.UserFrom.UserID;
            data.Sender = ToPresence(message.UserFrom);
            data.Recipient = ToPresence(row.Users);
            data.GroupId = (group == null) ? Guid.Empty : (Guid)group.ChatGroupId;
            data.Text = (text == null) ? null : text.MessageText.ToString();
            data.SentAt = (DateTime)message.MessageTime.Value;
            data.Status = (MessageStatuses.MessageStatus)(int)row.Status;
            return data;
        }

        private static Presence.UserPresence ToPresence(UserEntity user) {
            Presence.UserPresence presence = new Presence.UserPresence();
            presence.UserId = (Guid)user.UserID;
            presence.UserName = user.Person.FullName.ToString();
            return presence;
        }

        internal sealed partial class UserGuidFilter {
            /// <summary>The message data whose recipient's clients the filter picks.</summary>
            internal Messages.Message data;
        }

        internal sealed partial class MessageFilter {
            /// <summary>The message data whose status changed.</summary>
            internal Messages.Message data;
        }
    }
}

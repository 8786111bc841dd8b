/*
 * Drives the chat packets end to end against a fresh Server for each test. Clients connect with
 * REGISTER_USER, messages go in through Send, and each case is reached through the packet name
 * passed to server.Chat. TakeSent returns the client pushes collected so far, and tests call it
 * once beforehand to discard the pushes from connecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Messages;
using App.MessageStatuses;
using App.Messaging;
using App.Presence;
using IxbeVel.Entities;
using VCLib.Entities;
using Xunit;

namespace Tests
{
    public class ChatTests
    {
        readonly Server server = new Server();

        /// <summary>
        /// A null to leaves Recipient null and a null group becomes Guid.Empty, so this one helper
        /// makes both direct and group sends. The reply holds one Message per recipient.
        /// </summary>
        List<Message> Send(string login, string text, Guid? to = null, Guid? group = null) =>
            (List<Message>)server.Chat(login, "SendMessageProcess", new Message
            {
                Recipient = to == null ? null : new UserPresence { UserId = to.Value }, GroupId = group ?? Guid.Empty, Text = text,
            });

        [Fact]
        public void ConnectingAndLeavingAreSentToEveryConnectedClient()
        {
            server.Run("ann", "REGISTER_USER");
            server.Run("ben", "REGISTER_USER");
            server.Run("ben", "REREGISTER_USER");
            server.Run("ann", "UNREGISTER_USER");

            // Flattens each push to client, process, user name and online flag. Trace: ann's
            // connect reaches only ann, ben's connect and reconnect each reach both clients, and
            // ann's leave reaches only ben, with the online flag false.
            var sent = server.TakeSent().Select(s => (string)s["client"] + " " + s["process"] + " " + s["data"]["UserName"] + " " + s["data"]["IsOnline"]).ToArray();
            Assert.Equal(new[]
            {
                "ann UserRegister Ann Ames True",
                "ann UserRegister Ben Bell True", "ben UserRegister Ben Bell True",
                "ann UserRegister Ben Bell True", "ben UserRegister Ben Bell True",
                "ben UserUnRegister Ann Ames False",
            }, sent);
        }

        [Fact]
        public void InitChatGivesTheCurrentUser()
        {
            var user = (UserPresence)server.Chat("ben", "InitChatProcess");

            Assert.Equal("Ben Bell", user.UserName);
            Assert.Equal(Server.Ben, user.UserId);
            Assert.True(user.IsOnline);
        }

        [Fact]
        public void AMessageToAUserIsStoredAndReachesTheRecipientsClient()
        {
            server.Run("ben", "REGISTER_USER");
            server.Run("cat", "REGISTER_USER");
            server.TakeSent();

            // Only ben and cat are connected. The stored direct message starts Pending and is
            // pushed to ben's client alone.
            var sent = Send("ann", "Lunch?", to: Server.Ben).Single();

            Assert.Equal(new object[] { Server.Ann, Server.Ben, "Lunch?", MessageStatus.Pending },
                new object[] { sent.SenderId, sent.Recipient.UserId, sent.Text, sent.Status });
            var delivered = server.TakeSent().Single();
            Assert.Equal("ben", (string)delivered["client"]);
            Assert.Equal(sent.MessageId, (Guid)delivered["data"]["MessageId"]);
            Assert.Equal("Lunch?", ((List<UserMessages>)server.Chat("ben", "GetNewMessagesInfoProcess")).Single().Messages.Single().Text);
        }

        [Fact]
        public void AMessageToAGroupGoesToEveryMemberButTheSender()
        {
            server.Run("ann", "REGISTER_USER");
            server.Run("cat", "REGISTER_USER");
            server.TakeSent();

            // The group holds ben and cat besides the sender. Both get a stored copy, but only cat
            // is connected, so only cat's client gets a push.
            var sent = Send("ann", "Stand-up at ten", group: Server.Crew);

            Assert.Equal(new[] { Server.Ben, Server.Cat }, sent.Select(m => m.Recipient.UserId).OrderBy(g => g));
            Assert.All(sent, m => Assert.Equal(Server.Crew, m.GroupId));
            Assert.Equal(new[] { "cat" }, server.TakeSent().Select(s => (string)s["client"]));
        }

        [Fact]
        public void NewMessagesAreGroupedPerConversationOldestFirstAndBecomeDelivered()
        {
            Send("cat", "first", to: Server.Ann);
            Send("ben", "to the crew", group: Server.Crew);

            var info = (List<UserMessages>)server.Chat("ann", "GetNewMessagesInfoProcess");

            // The direct conversation lists the message seeded for ann before the new one, oldest
            // first. The fetch itself marks every returned message Delivered, and the stored row
            // shows status 1 with an update time of today.
            var direct = info.Single(u => u.UserId != null);
            Assert.Equal(Server.Ann, direct.UserId);
            Assert.Equal(new[] { "Hello Ann", "first" }, direct.Messages.Select(m => m.Text));
            Assert.Equal("to the crew", info.Single(u => u.GroupId == Server.Crew).Messages.Single().Text);
            Assert.All(info.SelectMany(u => u.Messages), m => Assert.Equal(MessageStatus.Delivered, m.Status));
            var stored = (ChatUserMessage)BaseClass.Load("IxbeVel.CHAT_USER_MESSAGE", direct.Messages[0].MessageId);
            Assert.Equal(1, (int)stored.Status);
            Assert.Equal(DateTime.Today, ((DateTime)stored.UpdateTime.Value).Date);
        }

        [Fact]
        public void AStatusChangeIsSavedAndSentToTheMatchingClients()
        {
            server.Run("ann", "REGISTER_USER");
            server.Run("ben", "REGISTER_USER");
            var message = Send("ben", "ping", to: Server.Ann).Single();
            server.TakeSent();

            message.Status = MessageStatus.Read;
            // Marking ann's copy Read pushes a status change to ann's client and drops the message
            // from her new messages. With Recipient cleared, a Delivered status is pushed to ben's
            // client, ben being the sender.
            server.Chat("ann", "MessageReadProcess", message);

            var change = server.TakeSent().Single();
            Assert.Equal("ann MessageStatusChange", change["client"] + " " + change["process"]);
            Assert.DoesNotContain(((List<UserMessages>)server.Chat("ann", "GetNewMessagesInfoProcess")).SelectMany(u => u.Messages), m => m.Text == "ping");
            message.Recipient = null;
            message.Status = MessageStatus.Delivered;
            server.Chat("ann", "MessageReceiveProcess", message);
            Assert.Equal("ben", (string)server.TakeSent().Single()["client"]);
        }

        [Fact]
        public void MessagesComeAPageAtATimeNewestFirst()
        {
            foreach (var text in new[] { "one", "two", "three" }) Send("ann", text, to: Server.Ben);
            Send("ben", "unread reply", to: Server.Ann);

            // Three messages go from ann to ben with a page size of two: page 0 holds the newest
            // two and page 1 the remaining one. Ben's reply to ann appears in neither page.
            var pages = new[] { 0, 1 }.Select(i => (List<Message>)server.Chat("ann", "GetMessagesProcess",
                new GetMessagesRequest { UserId = Server.Ben, PageSize = 2, PageIndex = i })).ToArray();

            Assert.Equal(new[] { "three", "two" }, pages[0].Select(m => m.Text));
            Assert.Equal(new[] { "one" }, pages[1].Select(m => m.Text));
        }

        [Fact]
        public void UsersComeWithOnlineFlagLastReadDateAndPinsLast()
        {
            server.Run("ben", "REGISTER_USER");
            server.Chat("ann", "InitChatProcess");

            // The list leaves out the caller and puts ben first, online and with the seeded
            // last-seen date; cat gets DateTime.MaxValue. After ben sends ann a message, ann's
            // entry in ben's list shows a last-seen date of today.
            var users = (List<UserPresence>)server.Chat("ann", "GetUsersProcess");

            Assert.Equal(new[] { "Ben Bell", "Cat Cole" }, users.Select(u => u.UserName));
            Assert.Equal(new[] { true, false }, users.Select(u => u.IsOnline));
            Assert.Equal(new DateTime(2026, 12, 5), users[0].LastSeen);
            Assert.Equal(DateTime.MaxValue, users[1].LastSeen);
            Send("ben", "news", to: Server.Ann);
            Assert.Equal(DateTime.Today, ((List<UserPresence>)server.Chat("ben", "GetUsersProcess"))[0].LastSeen.Value.Date);
        }

        [Fact]
        public void TheServerTellsItsTime()
        {
            var before = DateTime.Now;
            var now = (DateTime)server.Chat("cat", "GetDateTime");

            Assert.InRange(now, before, DateTime.Now);
        }

        [Fact]
        public void MistakesTheCodeChecksGetTheirAnswer()
        {
            // An unknown packet name gives null rather than an error, while a send to a user the
            // server does not know throws KeyNotFoundException.
            Assert.Null(server.Chat("ann", "NoSuchPacket"));
            Assert.Throws<KeyNotFoundException>(() => Send("ann", "hello?", to: Guid.NewGuid()));
        }
    }
}

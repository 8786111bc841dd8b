/*
 * Holds the shared data shapes of the chat program and a few static helpers that send requests
 * through VCLib. Each helper builds a named system process with
 * VCLib.Common.Functions.CreateSystem and attaches attributes. It then either runs the process at
 * once through ApplyingProcessor.Execute or hands it back unrun to the caller. The serializable
 * classes for profiles, presence, messages, batches and paging carry data only, apart from
 * UserPair equality, the presence status text and its JSON ToString. ClockSource.GetNow reuses
 * ChatPacketFactory to fetch the time and then moves it forward locally with the tick counter.
 */
using System;
using System.Collections.Generic;
using VCLib.Common;

namespace App.NumberGeneration
{
    //Уникальный номер
    public static class NumberGenerator
    {
        /// <summary>
        /// Runs GenerateNumberProcess with the entity id and number name as attributes; the Execute
        /// result is unboxed to int, so any result other than a boxed int makes the cast throw.
        /// </summary>
        public static int GenerateNumber(int EntityID, string NumberName)
        {
            var p = VCLib.Common.Functions.CreateSystem("GenerateNumberProcess");
            p.CreateAttribute("EntityID", EntityID);
            p.CreateAttribute("NumberName", NumberName);

            return (int)VCLib.Common.ApplyingProcessor.Execute(p.CreateDynamicProcess(), p);
        }
    }
}

namespace App.ChatPackets
{
    public static class ChatPacketFactory
    {
        /// <summary>
        /// Builds and runs a ChatProcess in one step, with packetType carried in the PacketType
        /// attribute; the raw Execute result is returned unconverted, so callers cast it
        /// themselves, as ClockSource does for GetDateTime.
        /// </summary>
        public static object CreateChatPacket(string packetType, object inData)
        {
            var p = VCLib.Common.Functions.CreateSystem("ChatProcess", inData);
            p.CreateAttribute("PacketType", packetType);
            return VCLib.Common.ApplyingProcessor.Execute(p.CreateDynamicProcess(), p);
        }

        /// <summary>
        /// Same setup as CreateChatPacket, but the process comes back unexecuted, so the caller can
        /// add attributes and choose when to run it.
        /// </summary>
        public static Process CreateChatProcess(string packetType, object inData)
        {
            var p = VCLib.Common.Functions.CreateSystem("ChatProcess", inData);
            p.CreateAttribute("PacketType", packetType);
            return p;
        }
    }
}

namespace App.ServerConfig
{
    public static class ServerConfigurator
    {
        /// <summary>
        /// The params string goes to CreateSystem as the process input rather than as an attribute,
        /// and the result is returned just as the executor gives it.
        /// </summary>
        public static object GetServerConfiguration(string @params)
        {
            var p = VCLib.Common.Functions.CreateSystem("ServerConfigurationProcess", @params);
            return ApplyingProcessor.Execute(p.CreateDynamicProcess(), p);
        }
    }
}

namespace App.ChatEvents
{
    public static class ChatEventFactory
    {
        /// <summary>
        /// Builds a CHAT_EVENT process tagged with EventType and returns it without running it.
        /// </summary>
        public static Process CreateChatEvent(string eventName, object inData)
        {
            var p = VCLib.Common.Functions.CreateSystem("CHAT_EVENT", inData);
            p.CreateAttribute("EventType", eventName);
            return p;
        }
    }
}

namespace App.AccessFlags
{
    /// <summary>
    /// The values are given explicitly, so the numbers stay fixed if the members are reordered.
    /// </summary>
    public enum AccessLevel
    {
        Private = 0,
        Public = 1,
    }
}

namespace App.MessageStatuses
{
    public enum MessageStatus
    {
        Pending = 0,
        Delivered = 1,
        Read = 2,
    }
}

namespace App.Accounts
{
    using App.AccessFlags;

    [Serializable]
    public class UserProfile
    {
        /// <summary>
        /// Nullable, unlike the Guid ids of Message and UserPresence, so a profile may carry no
        /// user id.
        /// </summary>
        private Guid? userId;
        public Guid? UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
            }
        }
        private AccessLevel visibility;
        public AccessLevel Visibility
        {
            get { return visibility; }
            set { visibility = value; }
        }
        private string displayName;

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }
        private byte[] avatar;
        public byte[] Avatar
        {
            get { return avatar; }
            set { avatar = value; }
        }
        private byte[] thumbnail;
        public byte[] Thumbnail
        {
            get { return thumbnail; }
            set { thumbnail = value; }
        }
    }
}

namespace App.Relations
{
    /// <summary>
    /// Immutable pair of users; the ids can only be set in the constructor. Two pairs of the same
    /// ids are equal, so a pair finds its entry in a dictionary.
    /// </summary>
    public class UserPair
    {
        public readonly Guid UserIdFrom;
        public readonly Guid UserIdTo;
        public UserPair(Guid userIdFrom, Guid userIdTo)
        {
            UserIdFrom = userIdFrom;
            UserIdTo = userIdTo;
        }

        public override bool Equals(object obj)
        {
            // Order matters here: (A,B) and (B,A) are different pairs, and a null or non-UserPair
            // argument is never equal.
            return obj is UserPair other && other.UserIdFrom == UserIdFrom && other.UserIdTo == UserIdTo;
        }

        public override int GetHashCode()
        {
            // Plain XOR would give (A,B) and (B,A) the same hash; multiplying the second hash by
            // 31 usually separates them, and equal pairs still hash alike, as Equals needs.
            return UserIdFrom.GetHashCode() ^ (UserIdTo.GetHashCode() * 31);
        }
    }
}

namespace App.Messages
{
    using App.Accounts;
    using App.MessageStatuses;
    using App.Presence;

    [Serializable]
    public class Message
    {
        private Guid messageId;
        public Guid MessageId
        {
            get { return messageId; }
            set { messageId = value; }
        }

        private Guid senderId;
        public Guid SenderId
        {
            get { return senderId; }
            set { senderId = value; }
        }
        /// <summary>
        /// SenderId and Sender are set separately; nothing in this class keeps SenderId equal to
        /// Sender.UserId.
        /// </summary>
        private UserPresence sender;
        public UserPresence Sender
        {
            get { return sender; }
            set { sender = value; }
        }

        private UserPresence recipient;
        public UserPresence Recipient
        {
            get { return recipient; }
            set { recipient = value; }
        }
        private Guid groupId;

        public Guid GroupId
        {
            get { return groupId; }
            set { groupId = value; }
        }
        private Guid threadId;

        public Guid ThreadId
        {
            get { return threadId; }
            set { threadId = value; }
        }
        private string text;

        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        private DateTime sentAt;

        public DateTime SentAt
        {
            get { return sentAt; }
            set { sentAt = value; }
        }
        private UserProfile profile;

        public UserProfile Profile
        {
            get { return profile; }
            set { profile = value; }
        }
        private MessageStatus status;

        public MessageStatus Status
        {
            get { return status; }
            set { status = value; }
        }
    }
}

namespace App.Paging
{
    [Serializable]
    public class PageInfo
    {
        public Guid? FirstItemId;
        public Guid? LastItemId;
        public int PageSize;
        public int PageNumber;
    }
}

namespace App.Transfer
{
    using App.Messages;

    [Serializable]
    public class MessageBatch
    {
        public Guid? FirstId;
        public Guid? LastId;
        public List<Message> Messages;
    }
}

namespace App.Presence
{
    [Serializable]
    public class UserPresence
    {
        private Guid userId;
        public Guid UserId
        {
            get { return userId; }
            set { userId = value; }
        }
        private string userName;
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }
        private bool isOnline;
        public bool IsOnline
        {
            get { return isOnline; }
            set { isOnline = value; }
        }
        private DateTime? lastSeen;
        public DateTime? LastSeen
        {
            get { return lastSeen; }
            set { lastSeen = value; }
        }
        private string nickname;
        public string Nickname
        {
            get { return nickname; }
            set { nickname = value; }
        }
        /// <summary>
        /// A read-only property despite its name: it returns the online text when IsOnline is true
        /// and the offline text otherwise, without looking at LastSeen.
        /// </summary>
        public string GetStatusText
        {
            get
            {
                if (IsOnline)
                {
                    return "В сети";
                }
                return "Не в сети";
            }
        }
        public override string ToString()
        {
            // Returns the object as JSON from VCLib's serializer in place of the type name.
            return VCLib.Common.JSON.ObjectToJSON(this);
        }
    }
}

namespace App.Time
{
    using App.ChatPackets;

    /// <summary>
    /// Serves the current time from a fetched value moved forward by the local millisecond tick
    /// counter, so most calls need no request.
    /// </summary>
    public static class ClockSource
    {
        static object GetDateTimeSync = new object();
        static object GetDateTimeRemainingSync = new object();
        static DateTime GetDateTimeCache;
        static long GetDateTimeTicksCache;
        public static DateTime GetNow()
        {
            // When Global.VCListenerMode is nonzero, the local clock is used directly and the
            // cache is neither read nor updated.
            if (Global.VCListenerMode != 0)
            {
                return DateTime.Now;
            }
            // One lock covers the check, the refresh and the tick stamp, so two threads cannot add
            // the same interval to the cache twice.
            lock (GetDateTimeRemainingSync)
            {
                // Casting to uint turns the negative half of TickCount into large positive values,
                // so the counter only falls back to zero when it wraps after about 49.7 days.
                var currentTickCount = (uint)Environment.TickCount;
                // A fresh time is fetched on first use (stored tick 0), when the counter is below
                // the stored tick because it wrapped, or when moving forward would cross midnight:
                // a cached 23:59:58 plus 3000 ms lands on the next day, so the time is fetched
                // instead.
                if ((GetDateTimeTicksCache == 0) || (GetDateTimeTicksCache > currentTickCount) || (GetDateTimeCache.Day != new DateTime(GetDateTimeCache.Ticks + ((currentTickCount - GetDateTimeTicksCache) * TimeSpan.TicksPerMillisecond)).Day))
                {
                    // If the result is not a boxed DateTime, this cast throws and both cache
                    // fields keep their old values.
                    GetDateTimeCache = (DateTime)ChatPacketFactory.CreateChatPacket("GetDateTime", null);
                }
                else
                {
                    // Otherwise the elapsed milliseconds are added: 10:00:00.000 stamped at tick
                    // 5000, read again at tick 8000, gives 10:00:03.000.
                    GetDateTimeCache = GetDateTimeCache.AddMilliseconds(unchecked(currentTickCount) - GetDateTimeTicksCache);
                }
                // Stamping the tick after either branch makes the next call measure only from this
                // moment.
                GetDateTimeTicksCache = currentTickCount;
                return GetDateTimeCache;
            }
        }

    }

}

namespace App.Messaging
{
    using App.Messages;

    /// <summary>
    /// The new messages of one conversation: with a user, or in a group.
    /// </summary>
    [Serializable]
    public class UserMessages
    {
        /// <summary>
        /// Both ids are nullable and nothing here makes sure exactly one is set; Messages starts
        /// out null.
        /// </summary>
        public Guid? UserId;
        public Guid? GroupId;
        public List<Message> Messages;
    }

    /// <summary>
    /// One page of the conversation with a user.
    /// </summary>
    [Serializable]
    public class GetMessagesRequest
    {
        public Guid? UserId;
        public int PageSize;
        public int PageIndex;
    }
}

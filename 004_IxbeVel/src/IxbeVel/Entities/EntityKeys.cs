using VCLib.Expressions;

namespace IxbeVel.Entities
{
	// The field keys that the static constructors of the entity classes register; queries name fields by them.
	public partial class ChatUserMessage
	{
		public static readonly Column Id, StatusDate, StatusField, User, Message;
	}

	public partial class ChatMessage
	{
		public static readonly Column chatMessageIdKey, SentDate, Sender, ReceiverUser, ReceiverGroup, chatUserMessagesKey;
	}

	public partial class ChatTextMessage
	{
		public static readonly Column Text;
	}

	public partial class ChatGroup
	{
		public static readonly Column chatGroupIdKey, createTimeKey, nameKey, creatorKey, chatGroupUsersKey, chatMessagesKey;
	}

	public partial class ChatGroupUser
	{
		public static readonly Column chatGroupUserIdKey, addTimeKey, usersKey, chatGroupKey;
	}

	public partial class ChatPinnedUser
	{
		public static readonly Column chatPinnedUserIdKey, Owner, pinnedUserKey;
	}

	public partial class ChatFile
	{
		public static readonly Column chatDataMessageKey;
	}

	/// <summary>
	/// One record to export: the name of its entity type and its key.
	/// </summary>
	public class EntityFilter
	{
		public string TypeName;
		public System.Guid? Value;

		public EntityFilter() { }

		public EntityFilter(VCLib.Client.DataRecord record)
		{
			TypeName = record.TypeName;
			Value = record.Key;
		}

		public string GetTypeName()
		{
			return TypeName;
		}
	}
}

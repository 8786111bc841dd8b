/*
 * Maps one chat-user-message record onto a serializable entity bound to the data name
 * "IxbeVel.CHAT_USER_MESSAGE". Scalar properties fetch their field by name from
 * EntityFields.Of(this) through FieldLookup and cast it to a typed field. Reference properties
 * pass that field through ObjectResolver to read and through ValueStore to write. The static
 * constructor registers the same field names with FieldKeys.
 */
using System;
using System.Runtime.Serialization;
using VCLib.Entities;
using App.Core;
using IxbeVel.Business;
namespace IxbeVel.Entities
{
	/// <summary>
	///  聊天用户消息 (CHAT_USER_MESSAGE)
	/// </summary>
	[SerializableAttribute]
	public partial class ChatUserMessage : BusinessObject
	{
		/// <summary>
		/// The public constructor binds this entity to the data name "IxbeVel.CHAT_USER_MESSAGE";
		/// subclasses pass their own name through the protected overload instead.
		/// </summary>
		public ChatUserMessage():base("IxbeVel.CHAT_USER_MESSAGE"){}
		protected ChatUserMessage(string DataName) : base(DataName) {}
		protected ChatUserMessage(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue) : base(od, apartment, pkValue) {}
		protected ChatUserMessage(SerializationInfo info, StreamingContext context) : base(info, context) {}

		/// <summary>
		/// Single-row load: the manager, apartment and key go unchanged to
		/// LocalSourceFactory.Create.
		/// </summary>
		protected override VCLib.AccessLayer.Data BuildSelectQuery(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue)
		{
			return LocalSourceFactory.Create(od, apartment, pkValue);
		}

		/// <summary>
		/// The default query is an entity set for the apartment that ConnectionHandle reports for
		/// this instance.
		/// </summary>
		protected override VCLib.AccessLayer.Data BuildDefaultQuery()
		{
			return EntitySetFactory.Create(ConnectionHandle.GetApartment(this));
		}

		/// <summary>聊天用户消息ID</summary>
		public IdentityField ChatUserMessageID
		{
			get
			{
				// The field is looked up by name on every access, and the cast throws if the
				// stored field is of another type.
				return (IdentityField)FieldLookup.Get(EntityFields.Of(this), "ChatUserMessageID");
			}
		}

		/// <summary>更新时间</summary>
		public DateTimeField UpdateTime
		{
			get
			{
				return (DateTimeField)FieldLookup.Get(EntityFields.Of(this), "UpdateTime");
			}
		}

		/// <summary>状态</summary>
		public TextField Status
		{
			get
			{
				return (TextField)FieldLookup.Get(EntityFields.Of(this), "Status");
			}
		}

		/// <summary>用户</summary>
		public UserEntity Users
		{
			get
			{
				// The getter and the setter both work on the one "Users" field entry.
				return (UserEntity)ObjectResolver.Resolve(FieldLookup.Get(EntityFields.Of(this), "Users"));
			}
			set
			{
				ValueStore.Assign(FieldLookup.Get(EntityFields.Of(this), "Users"), value);
			}
		}

		/// <summary>聊天消息</summary>
		public ChatMessage ChatMessage
		{
			get
			{
				return (ChatMessage)ObjectResolver.Resolve(FieldLookup.Get(EntityFields.Of(this), "ChatMessage"));
			}
			set
			{
				ValueStore.Assign(FieldLookup.Get(EntityFields.Of(this), "ChatMessage"), value);
			}
		}

		/// <summary>
		/// Runs once, before the type is first used, and registers each of the five names that the
		/// property getters look up.
		/// </summary>
		static ChatUserMessage()
		{
			Id = FieldKeys.Register("ChatUserMessageID");
			StatusDate = FieldKeys.Register("UpdateTime");
			StatusField = FieldKeys.Register("Status");
			User = FieldKeys.Register("Users");
			Message = FieldKeys.Register("ChatMessage");
		}
	}//end of ChatUserMessage
}

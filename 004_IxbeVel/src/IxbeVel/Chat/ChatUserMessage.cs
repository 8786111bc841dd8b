using System;
using System.Runtime.Serialization;
using VCLib.Entities;
using App.Core;
using IxbeVel.Business;
using IxbeVel.Messaging;
namespace IxbeVel.Chat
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
		protected ChatUserMessage(VCLib.IObjectOperator od, VCLib.Entities.ApartmentBase apartment, object pkValue) : base(od, apartment, pkValue) {}
		/// <summary>
		/// Deserialization constructor, needed because the class is marked serializable; field
		/// values are restored by the base class.
		/// </summary>
		protected ChatUserMessage(SerializationInfo info, StreamingContext context) : base(info, context) {}

		protected override VCLib.Entities.ILocalSource CreateQuery(VCLib.IObjectOperator f, VCLib.Entities.ApartmentBase @as, object by)
		{
			return LocalSourceFactory.Create(f, @as, by);
		}

		protected override VCLib.Entities.ILocalSource CreateEntitySet()
		{
			return EntitySetFactory.Create(ConnectionHandle.Of(this));
		}

		/// <summary>聊天用户消息ID</summary>
		public VCLib.Expressions.CidField ChatUserMessageID
		{
			get
			{
				return (VCLib.Expressions.CidField)FieldTable.Get(ObjectFields.Of(this), "ChatUserMessageID");
			}
		}

		/// <summary>更新时间</summary>
		public VCLib.Expressions.DateTimeField UpdateTime
		{
			get
			{
				return (VCLib.Expressions.DateTimeField)FieldTable.Get(ObjectFields.Of(this), "UpdateTime");
			}
		}

		/// <summary>状态</summary>
		public VCLib.Expressions.StringField Status
		{
			get
			{
				return (VCLib.Expressions.StringField)FieldTable.Get(ObjectFields.Of(this), "Status");
			}
		}

		/// <summary>用户</summary>
		public VCLib.Common.Users Users
		{
			get
			{
				// The stored reference is resolved into a Users object on each read; the setter
				// stores the value as given.
				return (VCLib.Common.Users)ObjectResolver.Resolve(FieldTable.Get(ObjectFields.Of(this), "Users"));
			}
			set
			{
				ValueStore.Set(FieldTable.Get(ObjectFields.Of(this), "Users"), value);
			}
		}

		/// <summary>聊天消息</summary>
		public ChatMessage ChatMessage
		{
			get
			{
				// Resolved on each read like Users, so callers get a ChatMessage rather than the
				// raw field value.
				return (ChatMessage)ObjectResolver.Resolve(FieldTable.Get(ObjectFields.Of(this), "ChatMessage"));
			}
			set
			{
				ValueStore.Set(FieldTable.Get(ObjectFields.Of(this), "ChatMessage"), value);
			}
		}

		/// <summary>
		/// Field keys are created once per type, before first use, with the same names the property
		/// getters look up.
		/// </summary>
		static ChatUserMessage()
		{
			ChatUserMessageIDField = FieldKeys.Create("ChatUserMessageID");
			UpdateTimeField = FieldKeys.Create("UpdateTime");
			StatusField = FieldKeys.Create("Status");
			UsersField = FieldKeys.Create("Users");
			ChatMessageField = FieldKeys.Create("ChatMessage");
		}
	}//end of ChatUserMessage
}

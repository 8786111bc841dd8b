/*
 * Maps a chat message record with a send time and three links: the sending user, a receiving user
 * and a receiving group, plus a collection of per-user message rows. ChatTextMessage derives from
 * it and overrides both query builders, so these overrides serve only plain ChatMessage instances.
 * Every accessor looks its field up by name. Links resolve through ObjectResolver on read and go
 * through ValueStore on write, and the static constructor registers six names once for the type.
 */
using System;
using System.Runtime.Serialization;
using App.Core;
using VCLib.Entities;
using IxbeVel.Business;

namespace IxbeVel.Entities
{
	[Serializable]
	public partial class ChatMessage : BusinessObject
	{
		/// <summary>
		/// Binds the entity to "IxbeVel.CHAT_MESSAGE"; ChatTextMessage derives from this and
		/// passes its own data name.
		/// </summary>
		public ChatMessage() : base("IxbeVel.CHAT_MESSAGE") {}
		protected ChatMessage(string DataName) : base(DataName) {}
		protected ChatMessage(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue) : base(od, apartment, pkValue) {}
		protected ChatMessage(SerializationInfo info, StreamingContext context) : base(info, context) {}

		protected override VCLib.AccessLayer.Data BuildSelectQuery(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue)
		{
			return ChatMessageSelector.Select(od, apartment, pkValue);
		}
		protected override VCLib.AccessLayer.Data BuildDefaultQuery()
		{
			return ChatMessageBuilder.Build(ConnectionHandle.GetApartment(this));
		}

		public IdentityField ChatMessageId
		{
			get => (IdentityField)FieldLookup.Get(EntityFields.Of(this), "ChatMessageID");
		}
		public DateTimeField MessageTime
		{
			get => (DateTimeField)FieldLookup.Get(EntityFields.Of(this), "MessageTime");
		}

		/// <summary>
		/// UserTo and ChatGroup are separate links, so a message can point at a user, a group or
		/// both; this class sets no rule between them.
		/// </summary>
		public UserEntity UserFrom
		{
			get => (UserEntity)ObjectResolver.Resolve(FieldLookup.Get(EntityFields.Of(this), "UserFrom"));
			set => ValueStore.Assign(FieldLookup.Get(EntityFields.Of(this), "UserFrom"), value);
		}
		public UserEntity UserTo
		{
			get => (UserEntity)ObjectResolver.Resolve(FieldLookup.Get(EntityFields.Of(this), "UserTo"));
			set => ValueStore.Assign(FieldLookup.Get(EntityFields.Of(this), "UserTo"), value);
		}
		public ChatGroup ChatGroup
		{
			get => (ChatGroup)ObjectResolver.Resolve(FieldLookup.Get(EntityFields.Of(this), "ChatGroup"));
			set => ValueStore.Assign(FieldLookup.Get(EntityFields.Of(this), "ChatGroup"), value);
		}
		public EntityCollection ChatUserMessages
		{
			get => (EntityCollection)FieldLookup.Get(EntityFields.Of(this), "ChatUserMessages");
		}

		static ChatMessage()
		{
			chatMessageIdKey = FieldKeys.Register("ChatMessageID");
			// Several keys are stored under names that differ from the strings they register, such
			// as SentDate for "MessageTime". When tracing a key, search by the field string.
			SentDate = FieldKeys.Register("MessageTime");
			Sender = FieldKeys.Register("UserFrom");
			ReceiverUser = FieldKeys.Register("UserTo");
			ReceiverGroup = FieldKeys.Register("ChatGroup");
			chatUserMessagesKey = FieldKeys.Register("ChatUserMessages");
		}
	}
}

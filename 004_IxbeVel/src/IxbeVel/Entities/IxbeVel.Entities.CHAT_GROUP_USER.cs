/*
 * Maps the membership row between a group and a user. It has an identity and an add time, exposed
 * as field objects, and two links, Users and ChatGroup. The links resolve through ObjectResolver
 * on read and are written through ValueStore. Loading by primary key and the default query each go
 * through their own selector or builder, and the static constructor registers the four field names
 * once for the type.
 */
using System;
using System.Runtime.Serialization;
using App.Core;
using VCLib.Entities;
using IxbeVel.Business;

namespace IxbeVel.Entities
{
	[Serializable]
	public partial class ChatGroupUser : BusinessObject
	{
		/// <summary>
		/// Binds the entity to "IxbeVel.CHAT_GROUP_USER", one row per member of a group.
		/// </summary>
		public ChatGroupUser() : base("IxbeVel.CHAT_GROUP_USER") {}
		protected ChatGroupUser(string DataName) : base(DataName) {}
		protected ChatGroupUser(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue) : base(od, apartment, pkValue) {}
		protected ChatGroupUser(SerializationInfo info, StreamingContext context) : base(info, context) {}

		protected override VCLib.AccessLayer.Data BuildSelectQuery(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue)
		{
			return ChatGroupUserSelector.Select(od, apartment, pkValue);
		}
		protected override VCLib.AccessLayer.Data BuildDefaultQuery()
		{
			return ChatGroupUserBuilder.Build(ConnectionHandle.GetApartment(this));
		}

		/// <summary>
		/// Scalar fields return the field object, not a plain value, and offer no setter.
		/// </summary>
		public IdentityField ChatGroupUserId
		{
			get => (IdentityField)FieldLookup.Get(EntityFields.Of(this), "ChatGroupUserID");
		}
		public DateTimeField AddTime
		{
			get => (DateTimeField)FieldLookup.Get(EntityFields.Of(this), "AddTime");
		}

		public UserEntity Users
		{
			get => (UserEntity)ObjectResolver.Resolve(FieldLookup.Get(EntityFields.Of(this), "Users"));
			set => ValueStore.Assign(FieldLookup.Get(EntityFields.Of(this), "Users"), value);
		}
		/// <summary>
		/// Setting this link records which group the membership belongs to; the property shares its
		/// name with the ChatGroup type.
		/// </summary>
		public ChatGroup ChatGroup
		{
			get => (ChatGroup)ObjectResolver.Resolve(FieldLookup.Get(EntityFields.Of(this), "ChatGroup"));
			set => ValueStore.Assign(FieldLookup.Get(EntityFields.Of(this), "ChatGroup"), value);
		}

		static ChatGroupUser()
		{
			chatGroupUserIdKey = FieldKeys.Register("ChatGroupUserID");
			addTimeKey = FieldKeys.Register("AddTime");
			usersKey = FieldKeys.Register("Users");
			chatGroupKey = FieldKeys.Register("ChatGroup");
		}
	}
}

/*
 * Maps a chat group record: three scalar fields exposed as field objects, a link to the creating
 * UserEntity, and two collections of related rows. Every accessor looks its field up through
 * FieldLookup by name on each access. The Creator link resolves through ObjectResolver on read and
 * is written through ValueStore. The static constructor registers all six names once for the type.
 */
using System;
using System.Runtime.Serialization;
using App.Core;
using VCLib.Entities;
using IxbeVel.Business;

namespace IxbeVel.Entities
{
	[Serializable]
	public partial class ChatGroup : BusinessObject
	{
		/// <summary>
		/// Binds the entity to "IxbeVel.CHAT_GROUP"; the string must match the stored data name
		/// exactly.
		/// </summary>
		public ChatGroup() : base("IxbeVel.CHAT_GROUP") {}
		protected ChatGroup(string DataName) : base(DataName) {}
		protected ChatGroup(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue) : base(od, apartment, pkValue) {}
		protected ChatGroup(SerializationInfo info, StreamingContext context) : base(info, context) {}

		/// <summary>
		/// Builds the query that loads one group by primary key within the given apartment.
		/// </summary>
		protected override VCLib.AccessLayer.Data BuildSelectQuery(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue)
		{
			return ChatGroupSelector.Select(od, apartment, pkValue);
		}
		protected override VCLib.AccessLayer.Data BuildDefaultQuery()
		{
			return ChatGroupBuilder.Build(ConnectionHandle.GetApartment(this));
		}

		/// <summary>
		/// Returns the field object itself rather than its value, and has no setter. It uses the
		/// same "ChatGroupID" spelling as the static constructor.
		/// </summary>
		public IdentityField ChatGroupId
		{
			get => (IdentityField)FieldLookup.Get(EntityFields.Of(this), "ChatGroupID");
		}
		public DateTimeField CreateTime
		{
			get => (DateTimeField)FieldLookup.Get(EntityFields.Of(this), "CreateTime");
		}
		public TextField Name
		{
			get => (TextField)FieldLookup.Get(EntityFields.Of(this), "Name");
		}

		public UserEntity Creator
		{
			get => (UserEntity)ObjectResolver.Resolve(FieldLookup.Get(EntityFields.Of(this), "Creator"));
			set => ValueStore.Assign(FieldLookup.Get(EntityFields.Of(this), "Creator"), value);
		}
		/// <summary>
		/// The collection is returned straight from the field, without going through ObjectResolver
		/// as Creator does.
		/// </summary>
		public EntityCollection ChatGroupUsers
		{
			get => (EntityCollection)FieldLookup.Get(EntityFields.Of(this), "ChatGroupUsers");
		}
		public EntityCollection ChatMessages
		{
			get => (EntityCollection)FieldLookup.Get(EntityFields.Of(this), "ChatMessages");
		}

		static ChatGroup()
		{
			chatGroupIdKey = FieldKeys.Register("ChatGroupID");
			createTimeKey = FieldKeys.Register("CreateTime");
			nameKey = FieldKeys.Register("Name");
			creatorKey = FieldKeys.Register("Creator");
			chatGroupUsersKey = FieldKeys.Register("ChatGroupUsers");
			chatMessagesKey = FieldKeys.Register("ChatMessages");
		}
	}
}

/*
 * Maps a pin record that joins an owning user to a pinned user. Both are UserEntity links that
 * resolve through ObjectResolver on read and are written through ValueStore. The identity is
 * exposed as a read-only field object, and queries go through ChatPinnedUserSelector and
 * ChatPinnedUserBuilder. The static constructor registers the three field names once for the type.
 */
using System;
using System.Runtime.Serialization;
using App.Core;
using VCLib.Entities;
using IxbeVel.Business;

namespace IxbeVel.Entities
{
	[Serializable]
	public partial class ChatPinnedUser : BusinessObject
	{
		/// <summary>
		/// Binds the entity to "IxbeVel.CHAT_PINNED_USER", linking a user to a contact they
		/// pinned.
		/// </summary>
		public ChatPinnedUser() : base("IxbeVel.CHAT_PINNED_USER") {}
		protected ChatPinnedUser(string DataName) : base(DataName) {}
		protected ChatPinnedUser(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue) : base(od, apartment, pkValue) {}
		protected ChatPinnedUser(SerializationInfo info, StreamingContext context) : base(info, context) {}

		protected override VCLib.AccessLayer.Data BuildSelectQuery(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue)
		{
			return ChatPinnedUserSelector.Select(od, apartment, pkValue);
		}
		protected override VCLib.AccessLayer.Data BuildDefaultQuery()
		{
			return ChatPinnedUserBuilder.Build(ConnectionHandle.GetApartment(this));
		}

		public IdentityField ChatPinnedUserId
		{
			get => (IdentityField)FieldLookup.Get(EntityFields.Of(this), "ChatPinnedUserID");
		}

		/// <summary>
		/// This is the owning side. Both links have the same type, so swapping Users and PinnedUser
		/// still compiles but reverses the pin.
		/// </summary>
		public UserEntity Users
		{
			get => (UserEntity)ObjectResolver.Resolve(FieldLookup.Get(EntityFields.Of(this), "Users"));
			set => ValueStore.Assign(FieldLookup.Get(EntityFields.Of(this), "Users"), value);
		}
		public UserEntity PinnedUser
		{
			get => (UserEntity)ObjectResolver.Resolve(FieldLookup.Get(EntityFields.Of(this), "PinnedUser"));
			set => ValueStore.Assign(FieldLookup.Get(EntityFields.Of(this), "PinnedUser"), value);
		}

		static ChatPinnedUser()
		{
			chatPinnedUserIdKey = FieldKeys.Register("ChatPinnedUserID");
			// The key for "Users" is kept in Owner.
			Owner = FieldKeys.Register("Users");
			pinnedUserKey = FieldKeys.Register("PinnedUser");
		}
	}
}

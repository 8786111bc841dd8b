/*
 * Maps one stored chat-file record onto an object whose only own field is a link to a
 * ChatDataMessage. Loading by primary key goes through ChatFileSelector and the default query
 * through ChatFileBuilder, and the static constructor registers the link's field name once for the
 * type.
 */
using System;
using System.Runtime.Serialization;
using App.ChatData;
using App.Core;
using VCLib.Entities;

namespace IxbeVel.Entities
{
	[Serializable]
	public partial class ChatFile : ChatDataBase
	{
		/// <summary>
		/// Binds the entity to the "IxbeVel.CHAT_FILE" data name; subclasses pass their own name
		/// through the protected constructor instead.
		/// </summary>
		public ChatFile() : base("IxbeVel.CHAT_FILE") {}
		protected ChatFile(string DataName) : base(DataName) {}
		protected ChatFile(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue) : base(od, apartment, pkValue) {}
		protected ChatFile(SerializationInfo info, StreamingContext context) : base(info, context) {}

		protected override VCLib.AccessLayer.Data BuildSelectQuery(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue)
		{
			return ChatFileSelector.Select(od, apartment, pkValue);
		}
		protected override VCLib.AccessLayer.Data BuildDefaultQuery()
		{
			return ChatFileBuilder.Build(ConnectionHandle.GetApartment(this));
		}

		public ChatDataMessage DataMessage
		{
			// Looks the field up by name on every read and casts the resolved object, so a linked
			// object of any other type throws InvalidCastException.
			get => (ChatDataMessage)ObjectResolver.Resolve(FieldLookup.Get(EntityFields.Of(this), "ChatDataMessage"));
			set => ValueStore.Assign(FieldLookup.Get(EntityFields.Of(this), "ChatDataMessage"), value);
		}

		static ChatFile()
		{
			chatDataMessageKey = FieldKeys.Register("ChatDataMessage");
		}
	}
}

/*
 * Specialises ChatMessage for text content. It adds a MessageText field and has its own selector
 * and builder, so loading a text message runs ChatTextMessageSelector instead of the base one.
 */
using System;
using System.Runtime.Serialization;
using App.Core;
using VCLib.Entities;

namespace IxbeVel.Entities
{
	[Serializable]
	public partial class ChatTextMessage : ChatMessage
	{
		/// <summary>
		/// Passes its own data name to ChatMessage, so stored rows are of
		/// "IxbeVel.CHAT_TEXT_MESSAGE" while inheriting all message links.
		/// </summary>
		public ChatTextMessage() : base("IxbeVel.CHAT_TEXT_MESSAGE") {}
		protected ChatTextMessage(string DataName) : base(DataName) {}
		protected ChatTextMessage(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue) : base(od, apartment, pkValue) {}
		protected ChatTextMessage(SerializationInfo info, StreamingContext context) : base(info, context) {}

		protected override VCLib.AccessLayer.Data BuildSelectQuery(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue)
		{
			return ChatTextMessageSelector.Select(od, apartment, pkValue);
		}
		protected override VCLib.AccessLayer.Data BuildDefaultQuery()
		{
			return ChatTextMessageBuilder.Build(ConnectionHandle.GetApartment(this));
		}

		/// <summary>
		/// Returns the text field object and has no setter; links such as UserFrom are inherited
		/// from ChatMessage.
		/// </summary>
		public TextField MessageText
		{
			get => (TextField)FieldLookup.Get(EntityFields.Of(this), "MessageText");
		}

		static ChatTextMessage()
		{
			// Registers only the field this subclass adds and stores its key in Text.
			Text = FieldKeys.Register("MessageText");
		}
	}
}

/*
 * Base entity for chat file data. The static constructor registers one column key per field name.
 * Each property fetches the entity's field collection, looks up the same name in it and casts the
 * result to its field type. The protected constructors cover creating by name, loading by key from
 * a manager and apartment, and deserialization.
 */
using System;
using System.Runtime.Serialization;
using App.Core;
using IxbeVel.Business;
using VCLib.Entities;
using VCLib.Expressions;

namespace App.ChatData
{
	/// <summary>
	/// The data sent in a chat as a file: its name and its size.
	/// </summary>
	[Serializable]
	public class ChatDataBase : BusinessObject
	{
		/// <summary>
		/// Set once in the static constructor, before any member of the class is used.
		/// </summary>
		public static readonly Column chatDataIdKey, fileNameKey, fileSizeKey;

		protected ChatDataBase(string DataName) : base(DataName) {}
		protected ChatDataBase(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue) : base(od, apartment, pkValue) {}
		protected ChatDataBase(SerializationInfo info, StreamingContext context) : base(info, context) {}

		public IdentityField ChatDataID
		{
			get => (IdentityField)FieldLookup.Get(EntityFields.Of(this), "ChatDataID");
		}
		public TextField FileName
		{
			get => (TextField)FieldLookup.Get(EntityFields.Of(this), "FileName");
		}
		public TextField FileSize
		{
			get => (TextField)FieldLookup.Get(EntityFields.Of(this), "FileSize");
		}

		static ChatDataBase()
		{
			chatDataIdKey = FieldKeys.Register("ChatDataID");
			fileNameKey = FieldKeys.Register("FileName");
			fileSizeKey = FieldKeys.Register("FileSize");
		}
	}
}

using System;
using VCLib.Common.ServerEntities;
using VCLib.Entities;
using ebb5580dd49e4eacbb98bf941cd5e0c6;
using k;

namespace App.ChatData
{
    [CompanyEntity("55cfd724-48d3-4727-8aa3-386c75e9c23f", null, "IxbeVel.CHAT_DATA_MESSAGE", true)]
    [Serializable]
    public class ChatDataMessage : ChatMessage
    {
        public ChatDataMessage()
            : base("IxbeVel.CHAT_DATA_MESSAGE")
        {
        }
        protected ChatDataMessage(string DataName)
            : base(DataName)
        {
        }
        /// <summary>
        /// Used when the entity is loaded from a stored record identified by pkValue.
        /// </summary>
        protected ChatDataMessage(VCLib.Entities.EntityData od, ApartComponent apartment, object pkValue)
            : base(od, apartment, pkValue)
        {
        }
        /// <summary>
        /// Needed for binary deserialization of a [Serializable] type.
        /// </summary>
        protected ChatDataMessage(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #region Object Model
        protected override System.Collections.Generic.Dictionary<string, string> BuildSelectQuery(VCLib.Entities.EntityData __entity, ApartComponent __apartment, object __pkValue)
        {
            return VCLib.Entities.EntitiesHelper.PropertyToField(this, __entity, __apartment, __pkValue);
        }
        protected override VCLib.Entities.ILoader BuildDefaultQuery()
        {
            return VCLib.Entities.PropLoader.CreateLoader(ApartComponent.GetApartment(this));
        }
        #endregion
        /// <summary>
        /// ChatFile is kept as a child object under the key "ChatFile"; the getter and setter must
        /// use the same key.
        /// </summary>
        [CompanyEntity("combo_2")]
        public ChatFile ChatFile
        {
            get
            {
                return (ChatFile)this.GetChildObject<ChatFile>("ChatFile");
            }
            set
            {
                this.SetChildObject<ChatFile>("ChatFile", value);
            }
        }
    }
}

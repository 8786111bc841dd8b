/*
 * Declares the data-message chat entity, a ChatMessage registered with VCLib under the
 * IxbeVel.CHAT_DATA_MESSAGE name that adds one child ChatFile. Its constructors only pass through
 * to ChatMessage. Its query builders hand loading to LocalSourceFactory and EntitySetFactory.
 */
using System;
using VCLib.Common.ServerEntities;
using VCLib.Entities;
using App.Core;

namespace IxbeVel.Entities
{
    [CompanyEntity("55cfd724-48d3-4727-8aa3-386c75e9c23f", null, "IxbeVel.CHAT_DATA_MESSAGE", true)]
    [Serializable]
    public class ChatDataMessage : ChatMessage
    {
        public ChatDataMessage()
            : base("IxbeVel.CHAT_DATA_MESSAGE")
        {
        }
        /// <summary>
        /// Lets derived entities pass their own data name instead of the fixed one.
        /// </summary>
        protected ChatDataMessage(string DataName)
            : base(DataName)
        {
        }
        protected ChatDataMessage(VCLib.Entities.Manager od, VCLib.ExpressionsEx.Apartment apartment, object pkValue)
            : base(od, apartment, pkValue)
        {
        }
        protected ChatDataMessage(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #region Object Model
        protected override VCLib.AccessLayer.Data BuildSelectQuery(VCLib.Entities.Manager __entity, VCLib.ExpressionsEx.Apartment __apartment, object __pkValue)
        {
            return LocalSourceFactory.Create(__entity, __apartment, __pkValue);
        }
        /// <summary>
        /// The default query is built on the apartment that ConnectionHandle reports for this
        /// instance.
        /// </summary>
        protected override VCLib.AccessLayer.Data BuildDefaultQuery()
        {
            return EntitySetFactory.Create(ConnectionHandle.GetApartment(this));
        }
        #endregion
        /// <summary>
        /// Registers the column under the same ChatFile key that the property below uses for its
        /// child object.
        /// </summary>
        public static readonly VCLib.Expressions.Column Data = FieldKeys.Register("ChatFile");
        [CompanyEntity("combo_2")]
        public ChatFile ChatFile
        {
            get
            {
                return this.GetChildObject<ChatFile>("ChatFile");
            }
            set
            {
                this.SetChildObject<ChatFile>("ChatFile", value);
            }
        }
    }
}

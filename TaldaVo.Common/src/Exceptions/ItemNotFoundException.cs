/*
 * System exception that names the item that could not be found. The name is stored exactly as
 * given, with no substitution, so it may be null. It is serialized under "MissingItem".
 */
using System;
using System.Runtime.Serialization;

namespace TaldaVo.Common.Exceptions {
    [Serializable]
    public class ItemNotFoundException : SystemException {
        #region Fields

        /// <summary>
        /// The initializer runs first and every constructor then overwrites it, so the empty
        /// default never survives construction.
        /// </summary>
        private readonly string mMissingItem = "";

        #endregion

        #region Constructors

        public ItemNotFoundException(string itemName, string message) : base(message) {
            mMissingItem = itemName;
        }

        public ItemNotFoundException(string itemName, string message, Exception innerException) 
            : base(message,innerException){
            mMissingItem = itemName;
        }

        protected ItemNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            mMissingItem = info.GetString("MissingItem");
        }

        #endregion

        #region Properties

        public string MissingItemName {
            get { return mMissingItem; }
        }

        #endregion

        #region Methods

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("MissingItem", mMissingItem);
            base.GetObjectData(info, context);
        }

        #endregion
    }
}

/*
 * Exception that records the name of an assembly attribute involved in a failure. A null or empty
 * name becomes GeneralUtilities.InvalidString. The name survives serialization under the key
 * "AttributeName", which GetObjectData writes and the protected constructor reads.
 */
using System;
using System.Runtime.Serialization;

namespace TaldaVo.Common.Exceptions {
    [Serializable]
    public class AssemblyAttributeException : Exception {
        #region Fields

        private readonly string m_attributeName;

        #endregion

        #region Constructors

        /// <summary>
        /// The only constructor for normal use, so the message, inner exception and attribute name
        /// are always supplied together.
        /// </summary>
        public AssemblyAttributeException(string message, Exception inner, string attributeName) : base(message, inner) {
            if (!string.IsNullOrEmpty(attributeName)) {
                m_attributeName = attributeName;
            } else {
                m_attributeName = GeneralUtilities.InvalidString;
            }
        }

        protected AssemblyAttributeException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            m_attributeName = info.GetString("AttributeName");
        }

        #endregion

        #region Properties

        public string AttributeName {
            get { return m_attributeName; }
        }

        #endregion

        #region Methods

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("AttributeName", m_attributeName);
            base.GetObjectData(info, context);
        }

        #endregion
    }
}

/*
 * Data exception that names the mapper, and the class it was mapping, when a failure occurred.
 * Each name falls back to GeneralUtilities.InvalidString when null or empty, so both are set on
 * every normal construction. Both names round-trip through serialization under the keys
 * "ClassBeingMapped" and "MapperName".
 */
#region

using System;
using System.Data;
using System.Runtime.Serialization;

#endregion

namespace TaldaVo.Common.Exceptions {
    [Serializable]
    public class DatabaseMappingException : DataException {
        #region Fields

        private readonly string m_classBeingMapped;
        private readonly string m_mapperName;

        #endregion

        #region Constructors

        /// <summary>
        /// The argument order is message, mapper name, class name, then inner exception. Swapping
        /// the two name strings still compiles.
        /// </summary>
        public DatabaseMappingException(string message, string mapperName, string classBeingMapped, Exception innerException)
            : base(message, innerException) {
            if(!string.IsNullOrEmpty(mapperName)) {
                m_mapperName = mapperName;
            }
            else {
                m_mapperName = GeneralUtilities.InvalidString;
            }

            if(!string.IsNullOrEmpty(classBeingMapped)) {
                m_classBeingMapped = classBeingMapped;
            }
            else {
                m_classBeingMapped = GeneralUtilities.InvalidString;
            }
        }

        protected DatabaseMappingException(SerializationInfo info, StreamingContext context) : base(info, context) {
            m_classBeingMapped = info.GetString("ClassBeingMapped");
            m_mapperName = info.GetString("MapperName");
        }

        #endregion

        #region Properties

        public string ClassBeingMapped {
            get { return m_classBeingMapped; }
        }

        public string MapperName {
            get { return m_mapperName; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the two names before the base data, under the same keys the serialization
        /// constructor reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("ClassBeingMapped", m_classBeingMapped);
            info.AddValue("MapperName", m_mapperName);
            base.GetObjectData(info, context);
        }

        #endregion
    }
}

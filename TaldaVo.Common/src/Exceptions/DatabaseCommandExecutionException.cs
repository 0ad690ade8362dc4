/*
 * Data exception that describes a failed database command: its text, its CommandType and a
 * parameters string. A null or empty text or parameters string becomes
 * GeneralUtilities.InvalidString. Serialization writes a version number and then the three fields
 * under fixed keys, and the protected constructor reads them back by the same keys.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace TaldaVo.Common.Exceptions {
    [Serializable]
    public class DatabaseCommandExecutionException : DataException {
        #region Fields
        
        /// <summary>
        /// Written under "DatabaseCommandExceptionVersion" next to the data, so the layout of the
        /// keys can be identified when it is read back.
        /// </summary>
        private const int VERSION = 1;
        private readonly string m_commandText;
        private readonly CommandType m_commandType;
        /// <summary>
        /// The parameters are carried as one preformatted string, not as a collection.
        /// </summary>
        private readonly string m_parameters;
        
        #endregion
        #region Constructors

        public DatabaseCommandExecutionException(string message, string commandText, CommandType commandType, 
                                                 string parameters, Exception innerException)
            : base(message, innerException) {
            if (!string.IsNullOrEmpty(commandText)) {
                m_commandText = commandText;
            } else {
                m_commandText = GeneralUtilities.InvalidString;
            }

            m_commandType = commandType;

            if (!string.IsNullOrEmpty(parameters)) {
                m_parameters = parameters;
            } else {
                m_parameters = GeneralUtilities.InvalidString;
            }
        }

        protected DatabaseCommandExecutionException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            int version = info.GetInt32("DatabaseCommandExceptionVersion");

            m_commandText = info.GetString("CommandText");
            // GetValue returns object, so the enum is cast back from it using the type passed in.
            m_commandType = (CommandType) info.GetValue("CommandType", typeof (CommandType));
            m_parameters = info.GetString("Parameters");
        }

        #endregion

        #region Properties

        public string CommandText {
            get { return m_commandText; }
        }

        public CommandType CommandType {
            get { return m_commandType; }
        }

        public string Parameters {
            get { return m_parameters; }
        }

        #endregion

        /// <summary>
        /// Each key written here must match a key read in the serialization constructor.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("DatabaseCommandExceptionVersion", VERSION);
            info.AddValue("CommandText", m_commandText);
            info.AddValue("CommandType", m_commandType);
            info.AddValue("Parameters", m_parameters);
            base.GetObjectData(info, context);
        }
    }
}

/*
 * Base class that lets a derived class write log entries under a fixed library and class name. The
 * ClassLogger is created lazily on the first CreateLogEntry call and then reused. GetObjectData
 * writes the library and class name with a version number but not the logger, so an object rebuilt
 * through the serialization constructor creates a fresh logger on first use.
 */
#region

using System;
using System.Runtime.Serialization;

#endregion

namespace TaldaVo.Common {
    [Serializable]
    public abstract class LoggingClassBase {
        #region Fields

        private const int VERSION = 1;
        private readonly LoggingLibrary m_library;
        private string m_className;
        /// <summary>
        /// Stays null until the first log entry is made.
        /// </summary>
        private ClassLogger m_logger;

        #endregion

        #region Constructors

        protected LoggingClassBase(LoggingLibrary library, string className) {
            m_library = library;
            m_className = GeneralUtilities.GetStringValue(className);
        }

        protected LoggingClassBase(SerializationInfo info, StreamingContext context) {
            int version = info.GetInt32("LoggingClassVersion");

            m_className = info.GetString("LoggingClassName");
            m_library = (LoggingLibrary)info.GetValue("LoggingClassLibrary", typeof(LoggingLibrary));
        }

        #endregion

        #region Properties

        public string ClassName {
            get { return m_className; }
            // Changing ClassName after a log entry has been made does not affect the existing
            // logger, which keeps the name it was built with.
            set { m_className = GeneralUtilities.GetStringValue(value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Protected, for a derived class's own messages; the exception overload below is public.
        /// </summary>
        protected void CreateLogEntry(ErrorSeverity severity, string methodName, string developerMessage, string userMessage) {
            if(m_logger == null) {
                m_logger = new ClassLogger(m_library, m_className);
            }

            m_logger.CreateLogEntry(severity, methodName, developerMessage, userMessage);
        }

        public void CreateLogEntry(Exception exception, string methodName, string developerMessage, string userMessage) {
            if(m_logger == null) {
                m_logger = new ClassLogger(m_library, m_className);
            }

            m_logger.CreateLogEntry(exception, methodName, developerMessage, userMessage);
        }

        /// <summary>
        /// Virtual so that subclasses can add their own fields; ValidationResult calls it after
        /// writing its fields.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("LoggingClassVersion", VERSION);
            info.AddValue("LoggingClassName", m_className);
            info.AddValue("LoggingClassLibrary", m_library);
        }

        #endregion

    }
}

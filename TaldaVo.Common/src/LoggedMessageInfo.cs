/*
 * Holds one log entry: the trace value, class and method names, severity, developer and user
 * messages, an optional exception and stack-trace text. Constructors fill unset text with
 * GeneralUtilities.InvalidString and default the severity to Warning, and the string setters pass
 * values through GeneralUtilities.GetStringValue. ClassLogger constructs one, calls Configure to
 * set severity and messages, then sets Exception and StackTrace when logging an exception. Every
 * field is serialized under a fixed key, and the protected constructor reads the same keys back.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace TaldaVo.Common
{
    [Serializable]
    public class LoggedMessageInfo : ISerializable
    {
        #region Constants

        /// <summary>
        /// Written under "LoggedMessageInfoVersion" ahead of the other fields.
        /// </summary>
        private const int VERSION = 1;

        #endregion

        #region Private Member Variables

        /// <summary>
        /// Readonly, so only the constructors set it; there is no property setter.
        /// </summary>
        private readonly LoggingLibrary m_loggingTrace;
        private string m_className;
        private string m_developerMessage;
        private Exception m_exception;
        private string m_methodName;
        private ErrorSeverity m_severity;
        private string m_stackTrace;
        private string m_userMessage;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves both the class and method names as InvalidString.
        /// </summary>
        public LoggedMessageInfo(LoggingLibrary loggingTrace)
            : this(loggingTrace, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString)
        {
        }

        /// <summary>
        /// Leaves the method name as InvalidString.
        /// </summary>
        public LoggedMessageInfo(LoggingLibrary loggingTrace, string className)
            : this(loggingTrace, className, GeneralUtilities.InvalidString)
        {
        }

        public LoggedMessageInfo(LoggingLibrary loggingTrace, string className, string methodName)
        {
            // NotSet is mapped to Common; for example, new
            // LoggedMessageInfo(LoggingLibrary.NotSet) reports LoggingTrace as Common.
            if (loggingTrace == LoggingLibrary.NotSet)
            {
                m_loggingTrace = LoggingLibrary.Common;
            }
            else
            {
                m_loggingTrace = loggingTrace;
            }

            m_userMessage = GeneralUtilities.InvalidString;
            m_developerMessage = GeneralUtilities.InvalidString;
            m_className = GeneralUtilities.GetStringValue(className);
            m_exception = null;
            m_methodName = GeneralUtilities.GetStringValue(methodName);
            // The severity stays Warning until Configure or the Severity setter changes it.
            m_severity = ErrorSeverity.Warning;
            m_stackTrace = GeneralUtilities.InvalidString;
        }

        #endregion

        #region ISerializable Implementation

        protected LoggedMessageInfo(SerializationInfo info, StreamingContext context)
        {
            int version = info.GetInt32("LoggedMessageInfoVersion");

            m_loggingTrace = (LoggingLibrary)info.GetValue("InfoLoggingTrace", typeof(LoggingLibrary));
            m_userMessage = info.GetString("InfoUserMessage");
            m_developerMessage = info.GetString("InfoDeveloperMessage");
            m_className = info.GetString("InfoClassName");
            m_methodName = info.GetString("InfoMethodName");
            m_severity = (ErrorSeverity)info.GetValue("InfoErrorSeverity", typeof(ErrorSeverity));
            // The exception is restored as an object, while the stack trace comes back separately
            // as text.
            m_exception = (Exception)info.GetValue("InfoException", typeof(Exception));
            m_stackTrace = info.GetString("InfoStackTrace");
        }

        #endregion

        #region Properties

        public string ClassName
        {
            get
            {
                return m_className;
            }
            set
            {
                m_className = GeneralUtilities.GetStringValue(value);
            }
        }

        public string DeveloperMessage
        {
            get
            {
                return m_developerMessage;
            }
            set
            {
                m_developerMessage = GeneralUtilities.GetStringValue(value);
            }
        }

        public Exception Exception
        {
            get
            {
                return m_exception;
            }
            set
            {
                // Stored as given, with no normalizing; null is accepted.
                m_exception = value;
            }
        }

        public LoggingLibrary LoggingTrace
        {
            get
            {
                return m_loggingTrace;
            }
        }

        public string MethodName
        {
            get
            {
                return m_methodName;
            }
            set
            {
                m_methodName = GeneralUtilities.GetStringValue(value);
            }
        }

        public ErrorSeverity Severity
        {
            get
            {
                return m_severity;
            }
            set
            {
                m_severity = value;
            }
        }

        public string StackTrace
        {
            get
            {
                return m_stackTrace;
            }
            set
            {
                m_stackTrace = GeneralUtilities.GetStringValue(value);
            }
        }

        public string UserMessage
        {
            get
            {
                return m_userMessage;
            }
            set
            {
                m_userMessage = GeneralUtilities.GetStringValue(value);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Both audiences get the same text.
        /// </summary>
        public void Configure(ErrorSeverity errorSeverity, string message)
        {
            m_severity = errorSeverity;
            DeveloperMessage = message;
            UserMessage = message;
        }

        /// <summary>
        /// Severity is written to the field directly, but the messages go through their properties
        /// so each is passed through GetStringValue.
        /// </summary>
        public void Configure(ErrorSeverity errorSeverity, string messageForDevelopers, string messageForUsers)
        {
            m_severity = errorSeverity;
            DeveloperMessage = messageForDevelopers;
            UserMessage = messageForUsers;
        }
        #endregion

        #region ISerializable Members

        /// <summary>
        /// Key names must match the protected constructor's; renaming one breaks reading data
        /// written with the old name.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("LoggedMessageInfoVersion", VERSION);

            info.AddValue("InfoLoggingTrace", m_loggingTrace);
            info.AddValue("InfoUserMessage", m_userMessage);
            info.AddValue("InfoDeveloperMessage", m_developerMessage);
            info.AddValue("InfoClassName", m_className);
            info.AddValue("InfoMethodName", m_methodName);
            info.AddValue("InfoErrorSeverity", m_severity);
            info.AddValue("InfoException", m_exception);
            info.AddValue("InfoStackTrace", m_stackTrace);
        }

        #endregion
    }
}

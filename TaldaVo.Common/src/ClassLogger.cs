/*
 * Logs messages on behalf of one class. It holds a LoggingLibrary value and a class name, and each
 * CreateLogEntry overload builds a LoggedMessageInfo from them plus the caller's method name, then
 * hands it to the logger from Logger.GetLogger. The shorter overloads forward to the four-argument
 * ones, reusing one text for both developer and user messages, or the exception's Message when no
 * text is given. Every exception overload logs at Error severity and attaches the exception and
 * its stack trace. Serialization stores only a version, the class name and the trace value; the
 * logger is looked up again when deserializing.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using TaldaVo.Common.Interfaces;

namespace TaldaVo.Common
{
    [Serializable]
    public class ClassLogger : ISerializable
    {
        #region Constants

        /// <summary>
        /// Written under "ClassLoggerVersion" alongside the serialized fields.
        /// </summary>
        private const int VERSION = 1;

        #endregion

        #region Private Member Variables

        /// <summary>
        /// Not serialized; both constructors obtain it from Logger.GetLogger.
        /// </summary>
        private readonly ILogger m_logger;
        private readonly LoggingLibrary m_loggingTrace;
        private string m_className;

        #endregion

        #region Constructors

        public ClassLogger(LoggingLibrary loggingTrace, string className)
        {
            // The check runs before any field is assigned, and the trace value is passed along
            // with the name.
            GeneralUtilities.VerifyStringNotNullOrBlank(className, "className", loggingTrace);

            m_loggingTrace = loggingTrace;
            m_className = className;
            m_logger = Logger.GetLogger();
        }

        #endregion

        #region Deserialization Constructors

        protected ClassLogger(SerializationInfo info, StreamingContext context)
        {
            int version = info.GetInt32("ClassLoggerVersion");

            m_className = info.GetString("LoggerClassName");
            m_loggingTrace = (LoggingLibrary)info.GetValue("LoggerTrace", typeof(LoggingLibrary));
            // The logger is not part of the stream, so it is fetched again here instead of being
            // restored.
            m_logger = Logger.GetLogger();
        }

        #endregion

        #region Properties

        public LoggingLibrary LoggingTrace
        {
            get
            {
                return m_loggingTrace;
            }
        }

        public string ClassName
        {
            get
            {
                return m_className;
            }
            set
            {
                // Unlike the constructor, the setter does not verify the name; it only passes it
                // through GetStringValue.
                m_className = GeneralUtilities.GetStringValue(value);
            }
        }

        #endregion

        #region Public Methods

        public void CreateLogEntry(ErrorSeverity severity, string methodName, string developerMessage, string userMessage)
        {
            LoggedMessageInfo logMessage = new LoggedMessageInfo(m_loggingTrace, m_className, methodName);
            logMessage.Configure(severity, developerMessage, userMessage);

            m_logger.CreateLogEntry(logMessage);
        }

        /// <summary>
        /// Logs the same text for developers and users.
        /// </summary>
        public void CreateLogEntry(ErrorSeverity severity, string methodName, string message)
        {
            CreateLogEntry(severity, methodName, message, message);
        }

        public void CreateLogEntry(Exception exception, string methodName, string message)
        {
            CreateLogEntry(exception, methodName, message, message);
        }

        public void CreateLogEntry(Exception exception, string methodName)
        {
            // The exception's Message serves as both developer and user text, so a null exception
            // fails here with a NullReferenceException.
            CreateLogEntry(exception, methodName, exception.Message);
        }

        public void CreateLogEntry(Exception exception, string methodName, string developerMessage, string userMessage)
        {
            LoggedMessageInfo logMessage = new LoggedMessageInfo(m_loggingTrace, m_className, methodName);
            logMessage.Configure(ErrorSeverity.Error, developerMessage, userMessage);

            logMessage.Exception = exception;
            // The stack trace is copied as text because Exception.StackTrace is null for an
            // exception that was never thrown; the setter passes that null through GetStringValue.
            logMessage.StackTrace = exception.StackTrace;

            m_logger.CreateLogEntry(logMessage);
        }

        #endregion

        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These keys must match the ones read by the deserialization constructor, or
            // deserializing fails.
            info.AddValue("ClassLoggerVersion", VERSION);

            info.AddValue("LoggerClassName", m_className);
            info.AddValue("LoggerTrace", m_loggingTrace);
        }

        #endregion
    }
}

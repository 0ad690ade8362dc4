using System;
using System.Runtime.Serialization;

namespace TaldaVo.Common
{
    /// <summary>
    /// This is the container for an application error/event.  It
    /// contains the actual exception if one was passed in, as well 
    /// as the time it happened and a developer defined name.
    /// </summary>
    [Serializable]
    public class ApplicationEventReport : ISerializable
    {
        #region Consts
        /// <summary>
        /// Written as ApplicationEventReportVersion.
        /// </summary>
        private const int VERSION = 1;
        #endregion

        #region Members
        private string m_developerMessage;
        private readonly string m_name;
        /// <summary>
        /// Severity, name and time are fixed at construction. The messages and Exception can change
        /// later.
        /// </summary>
        private readonly ErrorSeverity m_severity;
        private readonly DateTime m_time;
        private string m_userMessage;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="severity">ErrorSeverity</param>
        /// <param name="name">user defined title string</param>
        /// <param name="dateTime">time the exception was generated</param>
        public ApplicationEventReport(ErrorSeverity severity, string name, DateTime dateTime)
        {
            m_severity = severity;
            // The time is stored as the caller gives it, not read from the clock.
            m_time = dateTime;
            m_name = GeneralUtilities.GetStringValue(name);
            // Both messages stay InvalidString until they are set.
            m_developerMessage = GeneralUtilities.InvalidString;
            m_userMessage = GeneralUtilities.InvalidString;

        }

        /// <summary>
        /// Deserialization Constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected ApplicationEventReport(SerializationInfo info, StreamingContext context)
        {
            int version = info.GetInt32("ApplicationEventReportVersion");
            // These names must match those written in GetObjectData.
            m_severity = (ErrorSeverity)info.GetValue("EventSeverity", typeof(ErrorSeverity));
            m_time = info.GetDateTime("EventDateTime");
            m_name = info.GetString("EventName");
            m_developerMessage = info.GetString("EventDeveloperMessage");
            m_userMessage = info.GetString("EventUserMessage");
            Exception = (Exception)info.GetValue("EventException", typeof(Exception));
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Serialization method
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ApplicationEventReportVersion", VERSION);
            info.AddValue("EventSeverity", m_severity);
            info.AddValue("EventDateTime", m_time);
            info.AddValue("EventName", m_name);
            info.AddValue("EventDeveloperMessage", m_developerMessage);
            info.AddValue("EventUserMessage", m_userMessage);
            // The exception is serialized with the report, so an exception type that cannot be
            // serialized makes the whole report fail to serialize.
            info.AddValue("EventException", Exception);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Developer Message.  This should be detailed enough to direct a developer to a problem.
        /// </summary>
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

        /// <summary>
        /// Exception 
        /// </summary>
        public Exception Exception { get; set; }
        
        /// <summary>
        /// Time
        /// </summary>
        public DateTime DateTimeStamp
        {
            get
            {
                return m_time;
            }
        }

        /// <summary>
        /// Name 
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Severity
        /// </summary>
        public ErrorSeverity Severity
        {
            get
            {
                return m_severity;
            }
        }

        /// <summary>
        /// User Message
        /// </summary>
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
    }
}

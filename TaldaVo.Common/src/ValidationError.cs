/*
 * Describes one failed validation of a named parameter: its current value, optional bounds, a user
 * message, and a developer message built from them. The severity starts as Error. Most strings
 * pass through GeneralUtilities.GetStringValue, but the current value is kept as given. The
 * developer message is built once in the constructor, so later changes to the user message do not
 * rebuild it; it can only be replaced through its setter. The class implements ISerializable
 * itself, writing a version and every field under fixed keys that the protected constructor reads
 * back.
 */
#region using

using System;
using System.Runtime.Serialization;

#endregion

namespace TaldaVo.Common {
    [Serializable]
    public class ValidationError : ISerializable {
        #region Fields

        private const int VERSION = 1;

        private readonly string m_currentValue;
        private readonly string m_maxValue;
        private readonly string m_minValue;
        private readonly string m_parameterName;
        /// <summary>
        /// Filled by SetDeveloperMessage, and not readonly because the DeveloperMessage setter can
        /// replace it.
        /// </summary>
        private string m_developerMessage;
        private ErrorSeverity m_errorSeverity;

        private string m_userMessage;

        #endregion

        #region Constructors

        /// <summary>
        /// Passes InvalidString for both bounds, which makes SetDeveloperMessage leave out the
        /// range sentence.
        /// </summary>
        public ValidationError(string parameterName, string currentValue, string userMessage): this(parameterName, currentValue, userMessage, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString) { }

        /// <summary>
        /// The maximum comes before the minimum here, while the built message prints the minimum
        /// first.
        /// </summary>
        public ValidationError(string parameterName, string currentValue, string userMessage, string maxValue, string minValue) {
            m_errorSeverity = ErrorSeverity.Error;
            m_currentValue = currentValue;
            m_maxValue = GeneralUtilities.GetStringValue(maxValue);
            m_minValue = GeneralUtilities.GetStringValue(minValue);
            m_parameterName = GeneralUtilities.GetStringValue(parameterName);
            m_userMessage = GeneralUtilities.GetStringValue(userMessage);

            // Must run after every field is set, since it reads the name, the current value and
            // both bounds.
            SetDeveloperMessage();            
        }

        protected ValidationError(SerializationInfo info, StreamingContext context) {
            int version = info.GetInt32("ValidationErrorVersion");

            m_errorSeverity = (ErrorSeverity) info.GetValue("ValidationErrorSeverity", typeof (ErrorSeverity));
            m_currentValue = info.GetString("ErrorCurrentValue");
            m_maxValue = info.GetString("ErrorMaxValue");
            m_minValue = info.GetString("ErrorMinValue");
            m_parameterName = info.GetString("ErrorParameterName");
            m_developerMessage = info.GetString("ErrorDeveloperMessage");
            m_userMessage = info.GetString("ErrorUserMessage");
        }

        #endregion

        #region Properties

        public string CurrentValue {
            get { return m_currentValue; }
        }

        public string DeveloperMessage {
            get { return m_developerMessage; }
            set { m_developerMessage = GeneralUtilities.GetStringValue(value); }
        }

        public ErrorSeverity Severity
        {
            get { return m_errorSeverity; }
            set { m_errorSeverity = value; }
        }

        public string MaximumAllowedValue {
            get { return m_maxValue; }
        }

        public string MinimumAllowedValue {
            get { return m_minValue; }
        }

        public string ParameterName {
            get { return m_parameterName; }
        }

        public string UserMessage {
            get { return m_userMessage; }
            set { m_userMessage = GeneralUtilities.GetStringValue(value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Example: parameter "Port", value "70000", minimum "1" and maximum "65535" give "The
        /// value of 'Port' is invalid: 70000.  It must be between 1 and 65535." When either bound
        /// is InvalidString, only the first sentence is kept.
        /// </summary>
        private void SetDeveloperMessage() {
            m_developerMessage = string.Format("The value of '{0}' is invalid: {1}.", m_parameterName, m_currentValue);

            // Both bounds must be set; a single known bound is not shown at all.
            if (m_maxValue != GeneralUtilities.InvalidString && m_minValue != GeneralUtilities.InvalidString)
            {
                m_developerMessage += string.Format("  It must be between {0} and {1}.", m_minValue, m_maxValue);
            }
        }

        /// <summary>
        /// Immediate callers need the SerializationFormatter security permission to link to this
        /// method.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags=System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("ValidationErrorVersion", VERSION);
            info.AddValue("ValidationErrorSeverity", m_errorSeverity);
            info.AddValue("ErrorCurrentValue", m_currentValue);
            info.AddValue("ErrorMaxValue", m_maxValue);
            info.AddValue("ErrorMinValue", m_minValue);
            info.AddValue("ErrorParameterName", m_parameterName);
            // The stored text is written, so a deserialized error keeps any message set through
            // DeveloperMessage instead of the built one.
            info.AddValue("ErrorDeveloperMessage", m_developerMessage);
            info.AddValue("ErrorUserMessage", m_userMessage);
        }

        #endregion
    }
}

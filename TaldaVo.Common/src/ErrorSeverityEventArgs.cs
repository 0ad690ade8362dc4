/*
 * Carries an ErrorSeverity for event handlers. The constructor sets it and handlers can change it
 * through Severity.
 */
using System;

namespace TaldaVo.Common
{
    public class ErrorSeverityEventArgs : System.EventArgs
    {
        private ErrorSeverity m_severity;

        public ErrorSeverityEventArgs(ErrorSeverity severity)
        {
            m_severity = severity;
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

    }
}

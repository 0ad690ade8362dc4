using System;

namespace TaldaVo.DeviceCommunications
{
    /// <summary>
    /// Indicates that a read operation resulted in an error.
    /// </summary>
    public class HidReadErrorEventArgs : EventArgs
    {
        private int m_windowsErrorCode;
        private string m_windowsErrorMessage;

        /// <summary>
        /// Sets the error code and message.
        /// </summary>
        /// <param name="errorCode">the Windows error code</param>
        /// <param name="message">the Windows error message</param>
        public HidReadErrorEventArgs(int errorCode, string message)
        {
            // Code and message are stored unchecked, so the message may be null and need not match
            // the code.
            m_windowsErrorCode = errorCode;
            m_windowsErrorMessage = message;
        }

        /// <summary>
        /// returns the error code returned by Windows.
        /// </summary>
        public int ErrorCode
        {
            get {
                return m_windowsErrorCode;
            }
        }   // ErrorCode

        /// <summary>
        /// Returns the error message returned by Windows.
        /// </summary>
        public string ErrorMessage
        {
            // May be null if the raiser passed none.
            get {
                return m_windowsErrorMessage;
            }
        }   // ErrorMessage

    }   // HidReadErrorEventArgs
}

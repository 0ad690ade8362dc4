using System;

namespace TaldaVo.DeviceCommunications
{
    /// <summary>
    /// Indicates that a read operation has completed.
    /// </summary>
    public class ReportAvailableEventArgs : EventArgs
    {
        /// <summary>
        /// The array passed in is kept as is, not copied, so later changes by either side show
        /// through Report.
        /// </summary>
        private byte[] m_report;

        /// <summary>
        ///  Sets the Report.
        /// </summary>
        /// <param name="report">
        /// contains the report returned by the read operation.
        /// </param>
        public ReportAvailableEventArgs(byte[] report)
        {
            m_report = report;
        }

        /// Returns the report that was returned by the read.
        public byte[] Report
        {
            get
            {
                // Returns the stored array itself; callers share it with the event's sender and
                // other listeners.
                return m_report;
            }
        }   // Report

    }   // ReportAvailableEventArgs
}

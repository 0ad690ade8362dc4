namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// A problem found while loading a job that the user is told about (its kind maps to the
    /// locale keys JobReportableError_*).
    /// </summary>
    public class ReportableError
    {
        public enum ReportableErrorType
        {
            NoSessionsFound,
            MediaNotFound,
            MediaInfoFailedToLoad,
            DatabaseError
        }

        public ReportableError(ReportableErrorType errorType)
        {
            ErrorType = errorType;
        }

        public ReportableErrorType ErrorType { get; private set; }

        public string Details { get; set; }

        public string ItemPath { get; set; }

        /// <summary>
        /// The localized text for the user, with the item path filled in.
        /// </summary>
        public string UserMessage
        {
            get { return Locale.LocaleSelector.FormatString("JobReportableError_" + ErrorType, ItemPath); }
        }
    }
}

namespace TaldaVo.Common {
    /// <summary>
    /// Progress event carrying the severity reported for one item.
    /// </summary>
    public class ProgressSeverityEventArgs : ProgressItemEventArgs {
        #region Fields

        private readonly ErrorSeverity m_severity;

        #endregion

        #region Constructors

        public ProgressSeverityEventArgs(int itemNumber, ErrorSeverity severity) 
            :base(itemNumber){
            m_severity = severity;
        }
        
        #endregion

        #region Properties

        public ErrorSeverity Severity {
            get { return m_severity; }
        }

        #endregion
    }
}

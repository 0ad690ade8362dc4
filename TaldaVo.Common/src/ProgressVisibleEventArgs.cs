namespace TaldaVo.Common {
    /// <summary>
    /// Progress event telling a listener whether the item's label and progress bar should be shown.
    /// Both flags are fixed at construction.
    /// </summary>
    public class ProgressVisibleEventArgs : ProgressItemEventArgs {
        #region Fields

        private readonly bool m_labelVisible;
        private readonly bool m_progressBarVisible;

        #endregion

        #region Constructors

        public ProgressVisibleEventArgs(int itemNumber, bool labelVisible, bool progressBarVisible) 
            :base(itemNumber){
            m_labelVisible = labelVisible;
            m_progressBarVisible = progressBarVisible;
        }

        #endregion

        #region Properties

        public bool LabelVisible {
            get { return m_labelVisible; }
        }

        public bool ProgressBarVisible {
            get { return m_progressBarVisible; }
        }

        #endregion
    }
}

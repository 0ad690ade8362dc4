namespace TaldaVo.Common {
    /// <summary>
    /// Event data carrying the number of the progress item; the number is mutable so a handler can
    /// change it.
    /// </summary>
    public class ProgressItemEventArgs : System.EventArgs {
        #region Fields

        private int m_itemNumber;

        #endregion

        #region Constructors

        public ProgressItemEventArgs(int itemNumber) {
            m_itemNumber = itemNumber;
        }

        #endregion

        #region Properties

        public int ItemNumber {
            get { return m_itemNumber; }
            set { m_itemNumber = value; }
        }

        #endregion
    }
}

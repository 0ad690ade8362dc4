#region

using System;

#endregion

namespace TaldaVo.Common {
    /// <summary>
    /// Progress event carrying text for one item.
    /// </summary>
    public class ProgressItemTextEventArgs : ProgressItemEventArgs {
        #region Fields

        private readonly string m_text;

        #endregion

        #region Constructors

        public ProgressItemTextEventArgs(int itemNumber, string text) : base(itemNumber) {
            // Null becomes an empty string, so Text is never null.
            if(!String.IsNullOrEmpty(text)) {
                m_text = text;
            }
            else {
                m_text = String.Empty;
            }
        }

        #endregion

        #region Properties

        public string Text {
            get { return m_text; }
        }

        #endregion
    }
}

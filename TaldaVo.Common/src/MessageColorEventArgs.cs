/*
 * Event arguments that pair an error severity, passed to the ErrorSeverityEventArgs base, with a
 * System.Drawing color.
 */
using System.Drawing;

namespace TaldaVo.Common
{
    public class MessageColorEventArgs : ErrorSeverityEventArgs
    {
        #region Private Member Variables

        private System.Drawing.Color m_color;

        #endregion

        #region Constructors

        public MessageColorEventArgs(ErrorSeverity severity, System.Drawing.Color color)
            : base(severity)
        {
            m_color = color;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Unlike the severity handled by the base, the color can be replaced after construction.
        /// </summary>
        public Color Color
        {
            get
            {
                return m_color;
            }
            set
            {
                m_color = value;
            }
        }

        #endregion
    }
}

/*
 * Abstract base for event arguments that carry one string, fixed at construction.
 */
using TaldaVo.Common;
using System;

namespace TaldaVo.Common.EventArgs
{
    public abstract class StringEventArgs : System.EventArgs
    {
        #region Private Member Variables

        private readonly string m_stringValue;

        #endregion

        #region Constructors

        protected StringEventArgs(string value)
        {
            m_stringValue = value;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Protected, so each subclass decides whether and how to expose the value.
        /// </summary>
        protected string StringValue
        {
            get
            {
                return m_stringValue;
            }
        }

        #endregion
    }
}

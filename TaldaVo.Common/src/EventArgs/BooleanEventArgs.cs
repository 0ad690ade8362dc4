/*
 * Abstract event-args base that holds a single immutable bool. BooleanValue is protected, so each
 * subclass exposes it under its own property name.
 */
using System;

namespace TaldaVo.Common.EventArgs {
    public abstract class BooleanEventArgs : System.EventArgs {
        #region Fields

        private readonly bool m_boolValue;

        #endregion

        #region Constructors

        protected BooleanEventArgs(bool value) {
            m_boolValue = value;
        }

        #endregion

        #region Properties

        protected bool BooleanValue {
            get { return m_boolValue; }
        }

        #endregion

    }
}

/*
 * Immutable event data for a connection state change: a name plus the state before and after. All
 * three values are stored exactly as passed, with no null or equality check, so the old and new
 * states may be the same.
 */
using System;

namespace TaldaVo.Common.EventArgs {
    public class ConnectionStateChangedEventArgs : System.EventArgs {
        #region Fields

        private readonly string m_name;
        private readonly ConnectionState m_newConnectionState;
        private readonly ConnectionState m_oldConnectionState;

        #endregion

        #region Constructors

        /// <summary>
        /// The old state comes before the new one here, though the fields are declared new first.
        /// </summary>
        public ConnectionStateChangedEventArgs(string name, ConnectionState oldConnectionState,
                                                      ConnectionState newConnectionState) {
            m_name = name;
            m_oldConnectionState = oldConnectionState;
            m_newConnectionState = newConnectionState;
        }

        #endregion

        #region Properties

        public string Name {
            get { return m_name; }
        }

        public ConnectionState NewConnectionState {
            get { return m_newConnectionState; }
        }

        public ConnectionState OldConnectionState {
            get { return m_oldConnectionState; }
        }

        #endregion

    }
}

/*
 * Reports whether polling is on, keeping the flag in BooleanEventArgs and exposing it read-only as
 * IsPolling.
 */
using System;

namespace TaldaVo.Common.EventArgs {
    public class PollingStateChangedEventArgs : BooleanEventArgs {
        #region Constructors

        public PollingStateChangedEventArgs(bool isPolling)
            : base(isPolling) {
        }

        #endregion

        #region Properties

        public bool IsPolling {
            get { return BooleanValue; }
        }

        #endregion

    }
}

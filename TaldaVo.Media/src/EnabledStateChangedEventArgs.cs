/*
 * Event data carrying a single flag; the player raises it to report whether frame stepping is
 * available.
 */
using System;

namespace TaldaVo.Media
{
    public class EnabledStateChangedEventArgs : EventArgs
    {
        #region Constructors

        public EnabledStateChangedEventArgs(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        #endregion

        #region Properties

        public bool IsEnabled { get; private set; }

        #endregion
    }
}

/*
 * Bundles a registration status with an untyped payload as event arguments; both values are fixed
 * once at construction.
 */
using System;
using EventArgs = System.EventArgs;

namespace TaldaVo.ConnectLink.Common.Registration {
    public class RegistrationArgs : EventArgs {
        public RegistrationArgs(RegStatus status, object data) {
            this.Message = status;
            this.Data = data;
        }

        /// <summary>
        /// Stored unchecked, so it may be null.
        /// </summary>
        public object        Data    { get; private set; }
        public RegStatus Message { get; private set; }
    }
}

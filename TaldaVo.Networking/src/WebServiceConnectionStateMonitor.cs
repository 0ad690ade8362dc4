/*
 * Base class for connection state updaters that judge a web service by calling its Ping. A derived
 * class supplies the client through SetService in its constructor, along with a Name and Dispose.
 * UpdateCurrentConnectionState reports Connected only when Ping returns int.MinValue. Any other
 * result, or any exception, including the one from a service that was never set, yields
 * Disconnected.
 */
using System;
using System.ServiceModel;
using TaldaVo.Common;
using TaldaVo.Common.Interfaces;
using TaldaVo.WebServiceInterfaces;

namespace TaldaVo.Networking
{
    public abstract class WebServiceConnectionStateMonitor : IConnectionStateUpdater, IDisposable
    {
        /// <summary>
        /// Set by SetService. Until it is set, every update reports Disconnected.
        /// </summary>
        private ITaldaVoWebService service;

        public abstract string Name { get; }

        public abstract void Dispose();

        public ConnectionState UpdateCurrentConnectionState()
        {
            var connectionState = ConnectionState.Disconnected;

            try
            {
                var result = service.Ping();

                // For example, a Ping result of 0 or 1 leaves the state Disconnected.
                if (result == int.MinValue)
                {
                    connectionState = ConnectionState.Connected;
                }
            }
            catch (Exception)
            {
                connectionState = ConnectionState.Disconnected;
            }

            return connectionState;
        }

        protected void SetService(ITaldaVoWebService serviceToMonitor)
        {
            service = serviceToMonitor;
        }
    }
}

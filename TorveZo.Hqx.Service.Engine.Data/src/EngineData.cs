using TorveZo.Hqx.Service.Engine.Devices;
using TorveZo.Hqx.Service.Engine.Tasks;
using TorveZo.SuruDeviceAuthentication;
using System.Collections.Generic;

namespace TorveZo.Hqx.Service.Engine.Data
{
    /// <summary>
    /// Provides a global data store for engine
    /// </summary>
    public class EngineData
    {
        private static EngineData _instance;

        /// <summary>
        /// Singleton
        /// </summary>
        public static EngineData Instance
        {
            get
            {
                // Created on first access, then reused for every later read.
                return _instance ?? (_instance = new EngineData());
            }
        }

        /// <summary>
        /// Event delegate
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="token">The auth token sent with the event</param>
        public delegate void OnAuthTokenReceivedHandler(EngineData sender, string token);

        /// <summary>
        /// Event which occurs when the auth token has been received
        /// </summary>
        public event OnAuthTokenReceivedHandler OnTokenReceived;

        /// <summary>
        /// Invokes the even so the auth token can be used
        /// </summary>
        /// <param name="token">toekn to pass to subscribers</param>
        public void TokenReceived(string token)
        {
            // With no subscribers the event is null, and invoking it would throw, so the call is
            // skipped.
            if (OnTokenReceived != null)
            {
                // Handlers run synchronously on the caller's thread, so this returns only after
                // every subscriber finishes.
                OnTokenReceived(this, token);
            }
        }

        /// <summary>
        /// Global task list
        /// </summary>
        public List<ThreadTask> Tasks = new List<ThreadTask>();

        /// <summary>
        /// List of detected devices
        /// </summary>
        public List<DeviceTask> Devices = new List<DeviceTask>();

        /// <summary>
        /// Stays null until some caller assigns it.
        /// </summary>
        public DeviceAuthentication SuruDeviceAuthentication;
    }
}

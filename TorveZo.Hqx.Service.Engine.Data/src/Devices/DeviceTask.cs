using System;
using System.Collections.Generic;

namespace TorveZo.Hqx.Service.Engine.Devices
{
    /// <summary>
    /// A device the service has found, as kept in EngineData.Devices.
    /// </summary>
    public class DeviceTask
    {
        public string Id = string.Empty;
        public DateTime CreateDateTime = DateTime.UtcNow;
        public DeviceTaskStatus Status = DeviceTaskStatus.Added;
        public Dictionary<string, object> CustomProperties = new Dictionary<string, object>();

        /// <summary>
        /// Device kinds that hold a connection override these; a device found by discovery alone has
        /// nothing to open or close.
        /// </summary>
        public virtual void Connect()
        {
        }

        public virtual void Disconnect()
        {
        }
    }
}

using System;

namespace TorveZo.Hqx.Service.Engine.Devices.SSDP
{
    /// <summary>
    /// A device that answered the service's SSDP search.
    /// </summary>
    public class SSDPDeviceTask : DeviceTask
    {
        public string Name { get; set; }
        public string IpAddress { get; set; }
        public DateTime LastSeen { get; set; }
        public string Serial { get; set; }
        public string Model { get; set; }
        public string Version { get; set; }
    }
}

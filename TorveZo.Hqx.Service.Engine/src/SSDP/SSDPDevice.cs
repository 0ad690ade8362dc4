/*
 * Holds one network device as parsed from a JSON SSDP reply, with the JSON names mapped onto the
 * properties.
 */
namespace TorveZo.Hqx.Service.Engine.SSDP
{
    using System;
    using Newtonsoft.Json;

    public class SSDPDevice
    {
        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("sn")]
        public string Serial { get; set; }

        [JsonProperty("swver")]
        public string Version { get; set; }

        [JsonProperty("ip4addr")]
        public string IpAddress { get; set; }

        /// <summary>
        /// Not read from JSON; SSDPDeviceList stamps it when the device is added or heard again.
        /// </summary>
        public DateTime LastSeen { get; set; }
    }
}

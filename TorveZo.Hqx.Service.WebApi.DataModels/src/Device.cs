/*
 * Holds one device's identity, address, type, timing and status as plain public fields. Subclasses
 * set Type in their constructors, and Properties starts as an empty dictionary for extra values.
 */
using System;
using System.Collections.Generic;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class Device
    {
        public string Id = string.Empty;

        public string Model;
        public string Name;
        public string Serial;
        public string Version;
        public string Address;
        public string Type;
        public Dictionary<string, object> Properties = new Dictionary<string, object>();

        public DateTime CreateDateTime;
        public DateTime LastSeen;

        public DeviceStatusCode Status;
    }
}

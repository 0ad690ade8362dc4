/*
 * A Device whose constructor sets Type to "SSDPDevice", and which can turn its Address into an
 * HTTP stream URL.
 */
using System;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class SSDPDevice : Device
    {
        public static string DefaultTypeName = "SSDPDevice";

        public SSDPDevice()
        {
            Type = DefaultTypeName;
        }

        public string GetStreamPath()
        {
            string streamPath = string.Empty;
            if(!string.IsNullOrEmpty(this.Address))
            {
                streamPath = string.Format("http://{0}/stream", this.Address);
            }
            return streamPath;
        }
    }
}

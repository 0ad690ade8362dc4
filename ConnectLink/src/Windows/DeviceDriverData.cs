/*
 * Plain data holder pairing a device ID and status text with a Configuration Manager error code.
 */
using TaldaVo.ConnectLink.Common;
using System;

namespace ConnectLink.Windows
{
    public class DeviceDriverData
    {
        public ConfigManagerErrorCode ErrorCode { get; set; }
        public String DeviceId { get; set; }
        public String Status { get; set; }
    }
}

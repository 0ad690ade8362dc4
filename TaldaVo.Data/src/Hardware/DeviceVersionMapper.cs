using System.Data;

namespace TaldaVo.Data.Hardware
{

    /// <summary>
    /// Loads a <see cref="DeviceVersion"/> from a <see cref="DataRow"/>.
    /// </summary>
    public class DeviceVersionMapper : HardwareVersionMapper<DeviceVersion>
    {
        public override DeviceVersion Read(DataRow row)
        {
            return new DeviceVersion(MapVersionData(row));
        }
    }

}

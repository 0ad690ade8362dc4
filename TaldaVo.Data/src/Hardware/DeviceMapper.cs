using System;
using System.Data;

using TaldaVo.Data.Base;
using TaldaVo.Data.General;



namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// A class used to map a database row into a device object.
    /// </summary>
    public class DeviceMapper : HardwareMapper<Device>
    {
        /// <summary>
        /// A method to read data from a database row into an item.
        /// </summary>
        /// <param name="row">The row being read.</param>
        /// <returns>A fully instantiated item.</returns>
        public override Device Read(DataRow row)
        {
            // Every sub-mapper reads the same row, so the result set has to carry the device,
            // hardware type, device type and region columns together.
            Device device;
            ItemType baseItemType = MapItemData(row);

            // Get serial number prefix.
            string serialPrefix = (row["SerialNumberPrefix"] == System.DBNull.Value) ? 
                                  TaldaVo.Common.GeneralUtilities.InvalidString :
                                  (string)row["SerialNumberPrefix"];

            // Get the hardware type.
            HardwareType hardwareType;
            // The hardware type is set before the device type and region. Each setter receives a
            // separately mapped object.
            HardwareTypeMapper hardwareTypeMapper = new HardwareTypeMapper();
            hardwareType = hardwareTypeMapper.Read(row);

            // Instantiate the device.
            device = new Device(baseItemType, serialPrefix);
            device.SetHardwareType(hardwareType);

            // Get and set the device type.
            DeviceType deviceType;
            DeviceTypeMapper deviceTypeMapper;
            deviceTypeMapper = new DeviceTypeMapper();
            deviceType = deviceTypeMapper.Read(row);
            device.SetDeviceType(deviceType);

            // Set the region.
            Region region;
            RegionMapper regionMapper = new RegionMapper();
            region = regionMapper.Read(row);
            device.SetRegion(region);

            // Return the results.
            return device;
        }
    }
}

/*
 * Builds a Firmware from one data row. The shared id, name and description come from the
 * Firmware-prefixed columns named below, and a FirmwareTypeMapper reads the firmware type from the
 * same row.
 */
using System.Data;
using TaldaVo.Data.Base;
namespace TaldaVo.Data.Hardware
{
    public class FirmwareMapper : ItemTypeMapper<Firmware>
    {
        protected override string IdColumnName { get { return "FirmwareId"; } }
        protected override string DescriptionColumnName { get { return "FirmwareDescription"; } }
        protected override string NameColumnName { get { return "FirmwareName"; } }
        protected override string MappedClassName { get { return "Firmware"; } }

        public override Firmware Read(DataRow row)
        {
            ItemType baseItem = MapItemData(row);
            FirmwareTypeMapper typeMapper = new FirmwareTypeMapper();
            // Because both mappers read the same row, it must also carry the columns that
            // FirmwareTypeMapper expects.
            FirmwareType type = typeMapper.Read(row);
            Firmware firmware = new Firmware(baseItem);
            firmware.SetFirmwareType(type);
            return firmware;
        }

    }
}

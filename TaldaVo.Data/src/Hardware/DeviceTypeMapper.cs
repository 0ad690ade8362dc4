/*
 * Gives the ItemTypeMapper base the DeviceType column names and a label for the mapped class. Read
 * wraps the result of MapItemData in a DeviceType.
 */
using System.Data;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    public class DeviceTypeMapper : ItemTypeMapper<DeviceType>
    {
        protected override string IdColumnName => "DeviceTypeId";

        protected override string DescriptionColumnName => "DeviceTypeDescription";

        protected override string NameColumnName => "DeviceTypeName";

        protected override string MappedClassName => "DeviceType";

        public override DeviceType Read(DataRow row)
        {
            return new DeviceType(MapItemData(row));
        }
    }
}

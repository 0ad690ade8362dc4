/*
 * Maps a data row to a FirmwareType. It gives the ItemTypeMapper base the firmware type id, name
 * and description column names and the class name FirmwareType. Read then wraps the result of
 * MapItemData in a FirmwareType.
 */
using System.Data;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    public class FirmwareTypeMapper : ItemTypeMapper<FirmwareType>
    {
        protected override string IdColumnName
        {
            get 
            {
                return "FirmwareTypeId";
            }
        }

        protected override string DescriptionColumnName
        {
            get
            {
                return "FirmwareTypeDescription";
            }
        }

        protected override string NameColumnName
        {
            get 
            {
                return "FirmwareTypeName";
            }
        }

        protected override string MappedClassName
        {
            get
            {
                return "FirmwareType";
            }
        }

        /// <summary>
        /// Each call returns a new FirmwareType built from this single row.
        /// </summary>
        public override FirmwareType Read(DataRow row)
        {
            return new FirmwareType(MapItemData(row));
        }
    }
}

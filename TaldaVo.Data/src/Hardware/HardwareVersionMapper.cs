/*
 * Wraps the version fields that MapVersionData reads from a row in a new HardwareVersion.
 */
using System.Data;
using TaldaVo.Data.Base;
namespace TaldaVo.Data.Hardware
{
    public class HardwareVersionMapper : HardwareVersionMapper<HardwareVersion>
    {
        public override HardwareVersion Read(DataRow row)
        {
            return new HardwareVersion(MapVersionData(row));
        }
    }
}

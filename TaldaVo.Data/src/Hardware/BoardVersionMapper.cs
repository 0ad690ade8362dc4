/*
 * Maps a data row to a BoardVersion through the hardware version column mapping.
 */
using System.Data;

namespace TaldaVo.Data.Hardware
{
    public class BoardVersionMapper : HardwareVersionMapper<BoardVersion>
    {
        public override BoardVersion Read(DataRow row)
        {
            return new BoardVersion(MapVersionData(row));
        }
    }
}

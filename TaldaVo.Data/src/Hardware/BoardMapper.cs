using System.Data;

namespace TaldaVo.Data.Hardware
{

    /// <summary>
    /// Loads a <see cref="Board"/> from a <see cref="DataRow"/>.
    /// </summary>
    public class BoardMapper : HardwareMapper<Board>
    {
        /// <summary>
        /// Builds a Board from the shared hardware item columns; the hardware type is set
        /// separately by the caller.
        /// </summary>
        public override Board Read(DataRow row)
        {
            return new Board(MapItemData(row));
        }
    }

}

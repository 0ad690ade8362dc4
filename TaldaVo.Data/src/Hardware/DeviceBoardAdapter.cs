/*
 * Runs usp_GetDeviceBoards for one device id and rebuilds Board objects for a chosen device
 * version from the flat result rows. First the rows are filtered by DeviceVersionId and reduced to
 * one row per HardwareId. Each of those rows gives a Board and its HardwareType. The table is then
 * queried again on both ids, and one BoardVersion is added for each matching row.
 * GetBoardsForDeviceVersion can be called for several versions against the same ResultsTable.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{

    /// <summary>
    /// Retrieves a collection of Boards for a specific device.
    /// </summary>
    public class DeviceBoardAdapter : ObjectAdapterBase
    {
        #region Member Variables

        /// <summary>
        /// The database id of a device.
        /// </summary>
        private readonly int m_deviceId;

        #endregion

        #region Constructors

        public DeviceBoardAdapter(string connectionString, int deviceId) :
            base(connectionString)
        {
            m_deviceId = deviceId;
        }

        #endregion

        #region Properties

        protected override string CommandText => "usp_GetDeviceBoards";

        #endregion

        #region Methods

        protected override Collection<IDataParameter> GetParameters(IDbCommand command)
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();
            IDataParameter param = command.CreateParameter();
            param.ParameterName = "DeviceId";
            param.Value = m_deviceId;
            parameters.Add(param);
            return parameters;
        }

        public ReadOnlyCollection<Board> GetBoardsForDeviceVersion(int deviceVersionId)
        {
            List<Board> boardItems;

            DataTable resultsTable = ResultsTable;
            boardItems = new List<Board>();

            BoardMapper am = new BoardMapper();
            BoardVersionMapper bvm = new BoardVersionMapper();
            HardwareTypeMapper htm = new HardwareTypeMapper();
            // The integer is inserted directly into DataTable.Select expression syntax.
            string filter = $"DeviceVersionId = {deviceVersionId}";
            DataRow[] deviceRows = resultsTable.Select(filter);

            // When no row matches, an empty read-only collection is returned and no exception is
            // thrown.
            if (deviceRows != null && deviceRows.Length > 0)
            {
                // Without this step, a board with three version rows would produce three Board
                // objects instead of one.
                DataRow[] boardRows = GetDistinctBoardRows(deviceRows);

                foreach (DataRow boardRow in boardRows)
                {
                    Board b = am.Read(boardRow);
                    int boardId = b.ItemId;

                    HardwareType ht = htm.Read(boardRow);
                    b.SetHardwareType(ht);

                    // Searches the whole table, not deviceRows, so that every version row
                    // belonging to this board is collected.
                    string filter2 = $"DeviceVersionId = {deviceVersionId} AND HardwareId = {boardId}";
                    DataRow[] dvRows = resultsTable.Select(filter2);

                    foreach (DataRow dvRow in dvRows)
                    {
                        BoardVersion bv = bvm.Read(dvRow);
                        b.AddVersion(bv);
                    }
                    boardItems.Add(b);
                }
            }
            return new ReadOnlyCollection<Board>(boardItems);
        }

        private static DataRow[] GetDistinctBoardRows(IEnumerable<DataRow> deviceVersionRows)
        {
            return GetDistinctRows<int>(deviceVersionRows, "HardwareId");
        }

        #endregion

    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{

    /// <summary>
    /// Retrieves a collection of devices to which a board can be installed.
    /// </summary>
    public class BoardVersionDeviceAdapter : ObjectAdapterBase
    {
        #region Member Variables

        /// <summary>
        /// The database id of a board version.
        /// </summary>
        private readonly int m_boardVersionId;

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a <see cref="BoardVersionDeviceAdapter"/>.
        /// </summary>
        /// <param name="connectionString">The connection string used to connect to the data source.</param>
        /// <param name="boardVersionId">The database id of a board version.</param>
        public BoardVersionDeviceAdapter(string connectionString, int boardVersionId) :
            base(connectionString)
        {
            m_boardVersionId = boardVersionId;
        }

        #endregion

        #region Properties

        protected override string CommandText => "usp_GetBoardVersionDevices";

        #endregion

        #region Methods

        protected override Collection<IDataParameter> GetParameters(IDbCommand command)
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();
            IDataParameter param = command.CreateParameter();
            param.ParameterName = "BoardVersionId";
            param.Value = m_boardVersionId;
            parameters.Add(param);
            return parameters;
        }

        /// <summary>
        /// Returns each DeviceVersionId in the result only once, in the order first seen. A null
        /// column becomes GeneralUtilities.InvalidInt, so that value can appear in the result.
        /// </summary>
        public ReadOnlyCollection<int> GetDeviceVersionIdsForBoardVersion()
        {
            DataTable resultsTable = ResultsTable;
            List<int> deviceVersionIds = new List<int>();
            DataRow[] deviceVersionRows = resultsTable.Select();

            if (deviceVersionRows?.Length > 0)
            {
                foreach (DataRow deviceVersionRow in deviceVersionRows)
                {
                    int deviceVersionId = (DBNull.Value == deviceVersionRow["DeviceVersionId"]) ? GeneralUtilities.InvalidInt : (int) deviceVersionRow["DeviceVersionId"];
                    // List.Contains is linear, so the cost grows with the square of the row count.
                    // This is fine for the short lists a single board version returns.
                    if (!deviceVersionIds.Contains(deviceVersionId))
                    {
                        deviceVersionIds.Add(deviceVersionId);
                    }
                }
            }
            return new ReadOnlyCollection<int>(deviceVersionIds);
        }

        #endregion
    }
}

using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.ReportingSystems;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Calibration
{
    /// <summary>
    /// Retrieves a record containing the self cal merit settings for a reporting system, gold hardware version,
    /// and antenna switch position
    /// </summary>
    public class SelfCalMeritRecordAdapter : ObjectAdapterBase
    {
        #region Member Variables

        /// <summary>
        /// The antenna switch position.
        /// </summary>
        private readonly int mAntennaSwitchPosition;

        private readonly int mGoldHardwareVersionId;

        private readonly int mReportingSystemId;

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a <see cref="SelfCalMeritRecordAdapter"/>.
        /// </summary>
        /// <param name="connectionString">The connection string used to connect to the data source.</param>
        /// <param name="reportingSystemId">The reporting system used.</param>
        /// <param name="goldHardwareVersionId">The hardware version of the locator marked as gold.</param>
        /// <param name="antennaSwitchPosition">The antennaswitch position.</param>
        public SelfCalMeritRecordAdapter(string connectionString, int reportingSystemId, int goldHardwareVersionId, int antennaSwitchPosition) :
            base(connectionString)
        {
            mReportingSystemId = reportingSystemId;
            mGoldHardwareVersionId = goldHardwareVersionId;
            mAntennaSwitchPosition = antennaSwitchPosition;
        }

        #endregion

        #region Properties

        protected override string CommandText => "usp_GetLastSelfCalMeritValues";

        #endregion

        #region Methods

        /// <summary>
        /// A SelfCalMeritData entry is built from every row, while the record's own fields come
        /// only from the first row. This assumes every row repeats the same record-level values. An
        /// empty result throws ItemNotFoundException.
        /// </summary>
        public SelfCalMeritRecord GetSelfCalMeritRecord()
        {
            DataRow[] recordRows = ResultsTable.Select();
            if (recordRows.Length == 0)
            {
                throw new ItemNotFoundException("GetSelfCalMeritRecord", "Unable to locate self cal settings matching parameters");
            }

            SelfCalMeritDataMapper dmapper = new SelfCalMeritDataMapper();
            ReadOnlyCollection<SelfCalMeritData> meritData = dmapper.ReadAll(recordRows);

            // The merit data is read before the record mapper is created, because the mapper takes
            // that data in its constructor and attaches it to the record.
            SelfCalMeritRecordMapper rmapper = new SelfCalMeritRecordMapper(meritData);
            SelfCalMeritRecord retVal = rmapper.Read(recordRows[0]);

            return retVal;
        }

        /// <summary>
        /// Three parameters identify the record: the reporting system, the gold hardware version
        /// and the antenna switch position. Their names must match the procedure's parameters.
        /// </summary>
        protected override Collection<IDataParameter> GetParameters(IDbCommand command)
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();
            IDataParameter param = command.CreateParameter();
            param.ParameterName = "ReportingSystemId";
            param.Value = mReportingSystemId;
            parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "GoldHardwareVersionId";
            param.Value = mGoldHardwareVersionId;
            parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "AntennaSwitchPosition";
            param.Value = mAntennaSwitchPosition;
            parameters.Add(param);

            return parameters;
        }

        #endregion
    }
}

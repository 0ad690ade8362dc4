using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// Encapsulates the retrieval of the locator DSP code versions for a
    /// specific DSP code firmware.
    /// </summary>
    public class LocatorDspFirmwareVersionAdapter : ObjectAdapterBase
    {
        // the firmware whose DSP code versions are retrieved
        private readonly int m_dspCodeFirmwareId;

        /// <summary>
        /// Constructs and initializes a new instance of the
        /// <see cref="LocatorDspFirmwareVersionAdapter"/> class.
        /// </summary>
        /// <param name="connectionString">specifies the connection string to the
        /// database</param>
        /// <param name="dspCodeFirmwareId">specifies the database identifier of
        /// the DSP code firmware whose versions are retrieved.</param>
        public LocatorDspFirmwareVersionAdapter(string connectionString, int dspCodeFirmwareId)
            : base(connectionString)
        {
            m_dspCodeFirmwareId = dspCodeFirmwareId;
        }

        /// <summary>
        /// Specifies the stored procedure that is used to retrieve the information
        /// from the database.
        /// </summary>
        protected override string CommandText
        {
            get { return "usp_GetLocatorDspCodeVersions"; }
        }

        /// <summary>
        /// Creates a collection of database parameters that are passed
        /// into the stored procedure that is instantiated via the adapter.
        /// </summary>
        /// <param name="command">specifies the database command from which the
        /// parameters are being retrieved from</param>
        /// <returns>
        /// a collection of database parameters passed into the stored procedure
        /// </returns>
        protected override Collection<IDataParameter> GetParameters(IDbCommand command)
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();

            IDataParameter firmwareId = command.CreateParameter();
            firmwareId.ParameterName = "DspCodeFirmwareId";
            firmwareId.Value = m_dspCodeFirmwareId;
            parameters.Add(firmwareId);

            return parameters;
        }

        /// <summary>
        /// Adds every retrieved DSP code version to the supplied firmware.
        /// </summary>
        /// <param name="firmware">specifies the firmware that receives the
        /// versions.</param>
        public void LoadDspCodeVersionData(Firmware firmware)
        {
            LocatorDspFirmwareVersionMapper mapper = new LocatorDspFirmwareVersionMapper();
            // With no rows the firmware is left unchanged; every row is read as a DSP version and
            // added.
            DataRow[] rows = ResultsTable.Select();
            foreach (DataRow row in rows)
            {
                // The cast fails if the mapper returns another version type for a row.
                LocatorDspFirmwareVersion version = (LocatorDspFirmwareVersion)mapper.Read(row);
                firmware.AddVersion(version);
            }
        }
    }
}

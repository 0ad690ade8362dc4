/*
 * Reads rows from usp_GetLocatorCalibrationCertificate, called with the locator serial number as
 * its only parameter, and turns the first row into a CalibrationCertificate. GetParameters binds
 * the serial number stored by the constructor. GetLastCertificate reads the ResultsTable inherited
 * from ObjectAdapterBase and throws ItemNotFoundException when that table is empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Calibration
{

    /// <summary>
    /// Retrieves the most recent calibration certificate for the specified locator.
    /// </summary>
    public class CalibrationCertificateAdapter : ObjectAdapterBase
    {
        #region Member Variables

        /// <summary>
        /// The serial number of the device in question.
        /// </summary>
        private readonly string mSerialNumber;

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a <see cref="CalibrationCertificateAdapter"/>.
        /// </summary>
        /// <param name="connectionString">The connection string used to connect to the data source.</param>
        /// <param name="serialNumber">the serial number of the locator in question.</param>
        public CalibrationCertificateAdapter(string connectionString, string serialNumber) :
            base(connectionString)
        {
            // Kept exactly as given, null included, and passed unchanged as the SerialNumber
            // parameter value.
            mSerialNumber = serialNumber;
        }

        #endregion

        #region Properties

        protected override string CommandText => "usp_GetLocatorCalibrationCertificate";

        #endregion

        #region Methods

        public CalibrationCertificate GetLastCertificate()
        {
            // Select() with no filter returns every row in table order. Only index 0 is used, so
            // which certificate counts as the last one depends on the row order the procedure
            // returns.
            DataRow [] certRows = ResultsTable.Select();
            if (certRows.Length == 0)
            {
                throw new ItemNotFoundException("GetLastCertificate", "Unable to locate certificate matching parameters");
            }
            DataRow certRow = certRows[0];

            // Each column is cast directly. A DBNull in any of these columns throws
            // InvalidCastException instead of producing a default value.
            int id = (int)certRow["LocatorCalibrationResultId"];
            int rsId = (int)certRow["ReportingSystemId"];
            string locatorSerialNum = (string)certRow["SerialNumber"];
            string calName = (string)certRow["Name"];
            string calSoftwareVer = (string)certRow["CalibratorSoftwareVersion"];
            long timeStampLng = (long)certRow["TimeStamp"];
            bool result = (bool)certRow["Result"];

            // The stored long is converted to a DateTime marked as UTC before it goes into the
            // certificate.
            DateTime timeStamp = GeneralUtilities.GetDateTimeFromTimeStamp(timeStampLng, DateTimeKind.Utc);

            return new CalibrationCertificate(id, rsId, locatorSerialNum, calName, calSoftwareVer, timeStamp, result);
        }

        protected override Collection<IDataParameter> GetParameters(IDbCommand command)
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();
            IDataParameter param = command.CreateParameter();
            param.ParameterName = "SerialNumber";
            param.Value = mSerialNumber;
            parameters.Add(param);

            return parameters;
        }

        #endregion
    }
}

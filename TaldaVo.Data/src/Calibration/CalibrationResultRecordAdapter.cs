/*
 * Fetches the calibration matrix entries for one device serial number and frequency. The
 * constructor keeps both values, and GetParameters turns them into the "SerialNumber" and
 * "Frequency" parameters for the procedure named by CommandText. GetCalibrationMatrix then reads
 * the rows of the base class's ResultsTable and turns each one into a CalibrationMatrix.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;

using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Calibration
{
    public class CalibrationResultRecordAdapter : ObjectAdapterBase
    {
        #region Lifetime management

        private String mSerialNumber;
        private Int32 mFrequency;

        public CalibrationResultRecordAdapter(String connectionString, String serialNumber, Int32 frequency)
            : base(connectionString)
        {
            mSerialNumber = serialNumber;
            mFrequency = frequency;
        }

        #endregion

        #region Public methods

        protected override string CommandText
        {
            get { return "usp_GetLocatorCalibrationMatrix"; }
        }

        public ReadOnlyCollection<CalibrationMatrix> GetCalibrationMatrix()
        {
            // Select with no filter returns every row of the table.
            DataRow[] foundRows = ResultsTable.Select();

            // An empty result is an error here, not an empty collection, so callers must handle
            // ItemNotFoundException.
            if (foundRows.Length == 0)
            {
                throw new ItemNotFoundException("GetCalibrationMatrix", 
                                                "Unable to locate calibration matrix matching parameters");
            }

            Collection<CalibrationMatrix> values = new Collection<CalibrationMatrix>();

            foreach (DataRow row in foundRows)
            {
                // These are unboxing casts, so the columns must hold exactly int, int and double;
                // a DBNull or a float column throws InvalidCastException.
                int frequency = (int)row["Frequency"];
                int channelNumber = (int)row["ChannelNumber"];
                double channelValue = (double)row["ChannelValue"];

                values.Add(new CalibrationMatrix(frequency, channelNumber, channelValue));
            }

            // Callers get a read-only view and cannot add or remove entries.
            return new ReadOnlyCollection<CalibrationMatrix>(values);
        }

        #endregion

        #region Command generation helpers

        /// <summary>
        /// A new list is built on each call; the parameter names must match those the stored
        /// procedure declares.
        /// </summary>
        protected override Collection<IDataParameter> GetParameters(IDbCommand command)
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();
            IDataParameter parm;

            parm = command.CreateParameter();
            parm.ParameterName = "SerialNumber";
            parm.Value = mSerialNumber;
            parameters.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "Frequency";
            parm.Value = mFrequency;
            parameters.Add(parm);

            return parameters;
        }

        #endregion
    }
}

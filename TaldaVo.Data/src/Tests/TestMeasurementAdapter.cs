using System;
using System.Data;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Class that downloads measurement data from the database.
    /// </summary>
    public class TestMeasurementAdapter
        : ObjectAdapterBase
    {
        /// <summary>
        /// Instance constructor that provides the connection string to the database.
        /// </summary>
        /// <param name="connectionString">The database connection string.</param>
        public TestMeasurementAdapter(string connectionString)
            : base(connectionString) { }

        /// <summary>
        /// The stored procedure returns one row per expected result, each carrying its command's
        /// measurement columns.
        /// </summary>
        protected override string CommandText
        {
            get
            {
                return "usp_GetTestMeasurements";
            }
        }

        /// <summary>
        /// Returns a measurement that corresponds to the <see cref="CommandInfo.CommandId">Command Id</see> specified
        /// by parameter.
        /// </summary>
        /// <param name="commandInfo">The command info for the measurement.</param>
        /// <returns>A new <see cref="TestMeasurement">measurement</see> for the given <paramref name="commandInfo"/>.</returns>
        public TestMeasurement GetMeasurement(CommandInfo commandInfo)
        {
            // Execute must run first, or ResultsTable is null. The id is put straight into the
            // filter text, so a command id of 7 gives "CommandId = 7".
            DataRow[] rows = ResultsTable.Select("CommandId = " + commandInfo.ItemId);
            TestMeasurement measurement = null;
            //we expect a single row.
            if (rows != null && rows.Length > 0)
            {
                // The acquisition type and step id are read from the first row only; all rows for
                // a command are taken to share them.
                DataRow row = rows[0];

                MeasurementAcquisitionTypeMapper acquisitionTypeMapper = new MeasurementAcquisitionTypeMapper();
                MeasurementAcquisitionType acquisitionType = acquisitionTypeMapper.Read(row);
                switch (acquisitionType.AcquisitionMethod)
                {
                    case MeasurementAcquisitionMethod.Single:
                        measurement = new SingleTestMeasurement(commandInfo);
                        break;
                    case MeasurementAcquisitionMethod.Averaged:
                        // A null sample count is stored as InvalidInt rather than rejected.
                        int averagedNoSamples = (DBNull.Value == row["AveragedNumberOfSamples"]) ? GeneralUtilities.InvalidInt : (int)row["AveragedNumberOfSamples"];
                        measurement = new AveragedTestMeasurement(commandInfo);
                        ((AveragedTestMeasurement)measurement).AveragedNumberOfSamples = averagedNoSamples;

                        break;
                    default:
                        // An acquisition method with no case here fails the whole download rather
                        // than producing a partial measurement.
                        throw new InvalidOperationException("Unknown measurement acquisition type " + acquisitionType.AcquisitionMethod);
                }

                int stepId = (DBNull.Value == row["StepId"]) ? GeneralUtilities.InvalidInt : (int)row["StepId"];
                measurement.StepId = stepId;
                measurement.SetAcquisitionType(acquisitionType);


                ExpectedResultMapper expectedResultMapper = new ExpectedResultMapper();
                // Each row for the command adds one expected result to the measurement.
                foreach (DataRow expectedRow in rows)
                {
                    ExpectedResult expectedResult = expectedResultMapper.Read(expectedRow);
                    //add the result to the measurement.
                    measurement.AddExpectedResult(expectedResult);
                }
            }
            else
            {
                // A missing command is logged as a warning and null is returned, so callers must
                // check the result.
                string message = "Requested download of a test measurement that was not found in the database.  Id = " + commandInfo.ItemId;
                CreateLogEntry(TaldaVo.Common.ErrorSeverity.Warning, "LoadMeasurementData", message, message);
            }

            // Null is returned when no row matched.
            return measurement;
        }
    }
}

using System;
using System.Collections.ObjectModel;
using System.Data;

namespace TaldaVo.Data.Calibration
{
    /// <summary>
    /// The casts need exact column types: int for the ids and numbers, bool for Attenuated, and
    /// double for ChannelValue.
    /// </summary>
    public class CalibrationResultDataMapper
    {
        #region Public Methods
        /// <summary>
        /// Reads the the specified <see cref="DataRow"/> into a <see cref="CalibrationResultData"/> object.
        /// </summary>
        /// <param name="row">The <see cref="DataRow"/> to read the data from.</param>
        /// <returns>An <see cref="CalibrationResultData"/> object.</returns>
        /// <exception cref="DatabaseMappingException">Thrown when there is a problem with the data as it
        /// relates to the expected object.</exception>
        public CalibrationResultData Read(DataRow row)
        {
            CalibrationResultData resultData;
            try
            {
                // A DBNull or a mismatched column type throws InvalidCastException, which is not
                // turned into a DatabaseMappingException.
                Int32 frequencyId = (Int32)row["FrequencyId"];
                Int32 frequency = (Int32)row["Frequency"];
                Boolean attenuated = (Boolean)row["Attenuated"];
                Int32 channelNumber = (Int32)row["ChannelNumber"];
                Double calValue = (Double)row["ChannelValue"];
                resultData = new CalibrationResultData(frequencyId, frequency, attenuated, channelNumber, calValue);
                return resultData;
            }
            catch (DataException ex)
            {
                throw DataUtilities.CreateMappingException("CalibrationResultData", "CalibrationResultDataMapper", ex);
            }
        }

        /// <summary>
        /// Reads the the specified <see cref="DataRow"/> array into a an array of <see cref="CalibrationResultData"/> objects.
        /// </summary>
        /// <param name="rows">The <see cref="DataRow"/> array to read the data from.</param>
        /// <returns>An <see cref="CalibrationResultData"/> array.</returns>
        /// <exception cref="DatabaseMappingException">Thrown when there is a problem with the data as it
        /// relates to the expected object.</exception>
        public ReadOnlyCollection<CalibrationResultData> ReadAll(DataRow[] rows)
        {
            Collection<CalibrationResultData> list = new Collection<CalibrationResultData>();
            foreach (DataRow row in rows)
            {
                list.Add(Read(row));
            }
            return new ReadOnlyCollection<CalibrationResultData>(list);
        }
        #endregion // Public Methods
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Calibration
{
    /// <summary>
    /// Used to reads device calibration coefficients from the appropriate reference hardware.
    /// <remarks>
    /// Version 5
    /// Version 2
    /// Version 1
    /// </remarks>
    /// </summary>
    public class CalibrationCoefficientLimitsAdapter : ObjectAdapterBase
    {
        #region Constructors
        /// <summary>
        /// Constructs a <see cref="CalibrationCoefficientLimitsAdapter"/> object.
        /// </summary>
        /// <param name="connectionString">The database connection string.</param>
        /// <param name="goldHardwareVersionId">The gold hardware version id.</param>
        public CalibrationCoefficientLimitsAdapter(String connectionString, Int32 goldHardwareVersionId)
            : base(connectionString)
        {
            mGoldHardwareVersionId = goldHardwareVersionId;
        }
        #endregion // Constructors

        #region Base Overrides
        protected override string CommandText
        {
            // The procedure is filtered by HardwareVersionId from GetParameters and returns one
            // row per channel.
            get { return "usp_GetLocatorCalibrationCoefficientLimits"; }
        }
        #endregion // Base Overrides

        #region Public Methods
        /// <summary>
        /// Retrieve the calibration coefficient limits.
        /// </summary>
        /// <returns>A dictionary of coefficient limits where the key is an integer specifying
        /// the channel number.</returns>
        /// <exception cref="ItemNotFoundException">Thrown if there is no coefficient limits for the current hit.</exception>
        public Dictionary<int, CalibrationCoefficientLimits> GetCalibrationCoefficientLimits()
        {
            DataRow[] rows;
            // first, use the hardware version id specified in the constructor
            rows = ResultsTable.Select();
            // An empty result is treated as an error, never as an empty dictionary.
            if (rows.Length == 0) // if none can be found, throw exception
            {
                String message = "Unable to locate coef limits matching parameters";
                throw new ItemNotFoundException("GetCalibrationCoefficientLimits", message);
            }
            // The dictionary is keyed by channel number. Two rows for the same channel make Add
            // throw ArgumentException.
            Dictionary<int, CalibrationCoefficientLimits> limits = new Dictionary<int, CalibrationCoefficientLimits>(rows.Length);
            Int32 itemId, channelNumber;
            Double minRealCoef, maxRealCoef, attMinRealCoef, attMaxRealCoef;
            foreach (DataRow row in rows)
            {
                itemId = (Int32)row["Id"];
                channelNumber = (Int32)row["ChannelNumber"];
                minRealCoef = (Double)row["MinimumRealCoefficient"];
                maxRealCoef = (Double)row["MaximumRealCoefficient"];
                attMinRealCoef = (Double)row["AttenuatedMinimumRealCoefficient"];
                attMaxRealCoef = (Double)row["AttenuatedMaximumRealCoefficient"];
                // Every record gets the constructor's hardware version id and not a value from the
                // row.
                limits.Add(channelNumber, new CalibrationCoefficientLimits(itemId, mGoldHardwareVersionId, 
                    channelNumber, minRealCoef, maxRealCoef, attMinRealCoef, attMaxRealCoef));
            }

            return limits;
        }
        #endregion // Public Methods

        #region Protected Methods
        protected override Collection<IDataParameter> GetParameters(IDbCommand command)
        {
            Collection<IDataParameter> list = new Collection<IDataParameter>();
            IDataParameter param = command.CreateParameter();
            param.ParameterName = "HardwareVersionId";
            param.Value = mGoldHardwareVersionId;
            list.Add(param);
            return list;
        }
        #endregion // Protected Methods

        #region Private Members
        private readonly Int32 mGoldHardwareVersionId;
        #endregion // Private Members
    }
}

/*
 * Loads calibration error limits for one hardware version from the
 * usp_GetLocatorCalibrationErrorLimits procedure and returns them as a dictionary keyed by
 * frequency id. The version id given to the constructor serves twice: it is the procedure's only
 * parameter, and it is stamped onto every limits object that is returned.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Calibration
{
    public class CalibrationErrorLimitsAdapter : ObjectAdapterBase
    {
        private readonly int mGoldHardwareVersionId;
        public CalibrationErrorLimitsAdapter(string connectionString, int goldHardwareVersionId)
            :base(connectionString)
        {
            mGoldHardwareVersionId = goldHardwareVersionId;
        }

        protected override string CommandText
        {
            get { return "usp_GetLocatorCalibrationErrorLimits"; }
        }

        /// <summary>
        /// Works on the rows of ResultsTable. An empty result throws ItemNotFoundException instead
        /// of returning an empty dictionary.
        /// </summary>
        public Dictionary<int, CalibrationErrorLimits> GetCalibrationErrorLimits()
        {
            DataRow[] rows = ResultsTable.Select();
            if (rows.Length == 0)
            {
                throw new ItemNotFoundException("GetCalibrationErrorLimits", "Unable to locate error limits matching parameters");
            }

            // The dictionary is sized to the row count because each row yields exactly one entry.
            Dictionary<int, CalibrationErrorLimits> results = new Dictionary<int, CalibrationErrorLimits>(rows.Length);
            foreach (DataRow row in rows)
            {
                int limitsId = (int)row["Id"];
                int freqId = (int)row["FrequencyId"];
                int background = (int)row["BackgroundNoise"];
                double maxBallError = (double)row["MaximumBallError"];
                double maxGradientError = (double)row["MaximumGradientError"];
                // Dictionary.Add throws ArgumentException if two rows share a FrequencyId, so the
                // procedure must return at most one row per frequency.
                results.Add(freqId, new CalibrationErrorLimits(limitsId, mGoldHardwareVersionId, freqId, background, maxBallError, maxGradientError));
            }
            return results;
        }

        protected override Collection<IDataParameter> GetParameters(IDbCommand command)
        {
            Collection<IDataParameter> parms = new Collection<IDataParameter>();
            IDataParameter parm = command.CreateParameter();
            parm.ParameterName = "HardwareVersionId";
            parm.Value = mGoldHardwareVersionId;
            parms.Add(parm);
            return parms;
        }
    }
}

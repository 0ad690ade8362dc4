/*
 * Turns a CalibrationResultRecord into the parameter set for the usp_CreateCalibrationResult
 * stored procedure, which the ObjectWriterBase base class runs. The base class first creates an
 * error return parameter. Each scalar field then becomes one parameter, and all result data
 * entries are flattened into one comma-separated text parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Text;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Calibration
{
	public class CalibrationResultRecordWriter : ObjectWriterBase<CalibrationResultRecord>
	{
        public CalibrationResultRecordWriter(String connectionString)
            : base(connectionString)
        {
        }

		protected override string CommandText {
			get {
				return "usp_CreateCalibrationResult";
			}
		}

        protected override Collection<IDataParameter> GetParameters(IDbCommand command, CalibrationResultRecord item)
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();
            parameters.Add(CreateErrorReturnParameter(command));

            IDataParameter param = command.CreateParameter();
            param.ParameterName = "ReportingSystemId";
            param.Value = item.ReportingSystemId;
            parameters.Add(param);
            
            param = command.CreateParameter();
            param.ParameterName = "CalibratorSoftwareVersion";
            param.Value = item.CalibrationSoftwareVersion;
            parameters.Add(param);
            
            param = command.CreateParameter();
            param.ParameterName = "KnownLocatorId";
            // The record's public constructor guarantees a non-null Locator, so only its ItemId is
            // sent.
            param.Value = item.Locator.ItemId;
            parameters.Add(param);
            
            param = command.CreateParameter();
            param.ParameterName = "TimeStamp";
			// The UTC date goes through GeneralUtilities.GetTimeStampFromDateTime instead of being
			// sent as a DateTime.
			param.Value = GeneralUtilities.GetTimeStampFromDateTime(item.UtcDate);
			parameters.Add(param);
            
            param = command.CreateParameter();
            param.ParameterName = "Result";
            param.Value = item.Result;
            parameters.Add(param);
            
            param = command.CreateParameter();
            param.ParameterName = "AntennaSwitchPosition";
            param.Value = item.AntennaSwitchPosition;
            parameters.Add(param);

            // Each entry adds four fields in a fixed order: FrequencyId, Attenuated, ChannelNumber
            // and ChannelValue. Each field is preceded by a comma, and all entries go into one
            // flat list. For entries (3, true, 1, 0.5) and (4, false, 2, 1.25), the builder holds
            // ",3,True,1,0.5,4,False,2,1.25".
            StringBuilder paramValues = new StringBuilder(1024);
            List<CalibrationResultData> calDataList = item.CalibrationResultData;
            foreach (CalibrationResultData calData in calDataList)
            {
                paramValues.Append(",");
                paramValues.Append(calData.FrequencyId);
                paramValues.Append(",");
                // Booleans use default ToString; doubles use the invariant culture, so the text
                // does not depend on the current culture.
                paramValues.Append(calData.Attenuated);
                paramValues.Append(",");
                paramValues.Append(calData.ChannelNumber);
                paramValues.Append(",");
                paramValues.Append(calData.ChannelValue.ToString(CultureInfo.InvariantCulture));
            }

            // Drops the leading comma so the text starts with the first field. The record's
            // constructor refuses an empty data list, so records built that way always leave a
            // character to drop.
            String dataString = paramValues.ToString().Substring(1);

            param = command.CreateParameter();
            param.ParameterName = "CalDataList";
            param.Value = dataString;
            parameters.Add(param);

            return parameters;
        }
	}
}

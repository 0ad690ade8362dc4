/*
 * Turns one self-calibration merit record into the parameters for the stored procedure named by
 * CommandText; both members override ObjectWriterBase. GetParameters adds an error-return
 * parameter, the record's ids, its calibration time as a timestamp and the antenna switch
 * position, then flattens every self-cal entry into one comma-separated string.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Text;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Calibration
{
    /// <summary>
    /// Used to Write self cal merit data to the db.
    /// <remarks>
    /// Version 3
    /// </remarks>
    /// </summary>
    public class SelfCalMeritRecordWriter : ObjectWriterBase<SelfCalMeritRecord>
    {
        public SelfCalMeritRecordWriter(String connectionString)
            : base(connectionString)
        { }
        
        #region Protected Methods
        protected override string CommandText
        {
            get { return "usp_CreateSelfCalResult"; }
        }

        protected override Collection<IDataParameter> GetParameters(IDbCommand command, SelfCalMeritRecord item)
        {
            Collection<IDataParameter> list = new Collection<IDataParameter>();
            // The error-return parameter is created by the base type and goes into the list first,
            // before the named parameters.
            list.Add(CreateErrorReturnParameter(command));

            IDataParameter param = command.CreateParameter();
            param.ParameterName = "ReportingSystemId";
            param.Value = item.ReportingSystemId;
            list.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "KnownHardwareId";
            param.Value = item.KnownHardwareId;
            list.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "TimeStamp";
            // The record's UTC time goes through GeneralUtilities rather than being passed as a
            // DateTime, so the procedure receives whatever timestamp form that helper produces.
            param.Value = GeneralUtilities.GetTimeStampFromDateTime(item.UtcTimeOfCal);
            list.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "AntennaSwitchPosition";
            param.Value = item.AntennaSwitchPosition;
            list.Add(param);
            StringBuilder builder = new StringBuilder(1024);
            var data = item.SelfCalData;
            // Each entry adds a leading comma and then three values, frequency id, target 0 and
            // target 1, in the order the Values collection enumerates. For example, entries (3,
            // 1.5, 2) and (4, 0.25, 1) build ",3,1.5,2,4,0.25,1".
            foreach (var dataItem in data.Values)
            {
                builder.Append(",");
                builder.Append(dataItem.FrequencyId);
                builder.Append(",");
                // The numbers are appended using invariant culture formatting, so the decimal
                // separator is always a period and never adds extra commas to the list.
                builder.Append(Convert.ToString(dataItem.MeritTarget0, CultureInfo.InvariantCulture));
                builder.Append(",");
                builder.Append(Convert.ToString(dataItem.MeritTarget1, CultureInfo.InvariantCulture));
            }
            // Substring(1) drops only the first leading comma, so the example becomes
            // "3,1.5,2,4,0.25,1"; with no entries the builder is empty and an empty string is
            // sent.
            String serializedData = builder.Length > 0 ? builder.ToString().Substring(1) : String.Empty;
            param = command.CreateParameter();
            param.ParameterName = "SelfCalDataList";
            param.Value = serializedData;
            list.Add(param);

            return list;
        }
        #endregion // Protected Methods
    }
}

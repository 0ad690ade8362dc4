/*
 * Records the outcome of one calibration run: a reporting system id, the calibrator software
 * version, a UTC time, a pass flag, the antenna switch position, the known locator used and a
 * non-empty list of per-channel result data. The public constructor normalises the time to UTC and
 * rejects a missing locator or missing or empty data. The serialization constructor restores the
 * same fields by key name without repeating those checks. CalibrationResultRecordWriter reads the
 * getters to build its stored procedure parameters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TaldaVo.Common;
using TaldaVo.Data.Base;
using TaldaVo.Data.Hardware;

namespace TaldaVo.Data.Calibration
{
    [Serializable]
    public class CalibrationResultRecord : DatabaseItem
    {
        private const Int32 VERSION = 1;

        private readonly Int32 mAntennaSwitchPosition;
        private readonly String mCalibrationSoftwareVersion;
        private readonly DateTime mDate;
        private readonly KnownLocator mLocator;
        private readonly Int32 mReportingSystemId;
        private readonly Boolean mResult;
        /// <summary>
        /// Holds the list passed to the constructor itself, not a copy. The CalibrationResultData
        /// getter hands out copies instead.
        /// </summary>
        private readonly List<CalibrationResultData> mResultData;

        public CalibrationResultRecord(Int32 databaseId, Int32 reportingSystemId, String calibrationSoftwareVersion, DateTime time, Boolean result, Int32 antennaSwitchPosition, KnownLocator locator, List<CalibrationResultData> resultData)
            : base(databaseId)
        {
            mReportingSystemId = reportingSystemId;
            mCalibrationSoftwareVersion = calibrationSoftwareVersion;
            // ToUniversalTime treats Local and Unspecified kinds as local time and converts them,
            // and it leaves Utc values unchanged. As a result, UtcDate is in UTC whatever kind the
            // caller passes.
            mDate = time.ToUniversalTime();
            mResult = result;
            mAntennaSwitchPosition = antennaSwitchPosition;
            mLocator = locator;
            mResultData = resultData;
            // These checks run after the fields are assigned, but a throw still means no instance
            // reaches the caller. The writer relies on a non-null locator and at least one data
            // entry.
            if (mLocator == null)
            {
                throw new ArgumentNullException("mLocator", "Cannot create instance without a KnownLocator");
            }
            if (mResultData == null)
            {
                throw new ArgumentNullException("resultData", "Cannot create instance without setting result data");
            }
            if (mResultData.Count == 0)
            {
                throw new ArgumentOutOfRangeException("Cannot create instance with empty result data", "resultData");
            }
        }

        protected CalibrationResultRecord(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Int32 version = 0;
            version = info.GetInt32("CalibrationResultRecordVersion");

            mReportingSystemId = info.GetInt32("ReportingSystemId");
            mCalibrationSoftwareVersion = info.GetString("CalibrationSoftwareVersion");
            // The stored date is taken as written, so it is already UTC when the serialized
            // instance came from the public constructor.
            mDate = info.GetDateTime("Date");
            mResult = info.GetBoolean("Result");
            mAntennaSwitchPosition = info.GetInt32("AntennaSwitchPosition");
            mLocator = (KnownLocator)info.GetValue("Locator", typeof(KnownLocator));
            mResultData = (List<CalibrationResultData>)info.GetValue("ResultData", typeof(List<CalibrationResultData>));
        }

        public Int32 ReportingSystemId
        {
            get
            {
                return mReportingSystemId;
            }
        }

        public String CalibrationSoftwareVersion
        {
            get
            {
                return mCalibrationSoftwareVersion;
            }
        }

        public DateTime UtcDate
        {
            get
            {
                return mDate;
            }
        }

        public Boolean Result
        {
            get
            {
                return mResult;
            }
        }

        public Int32 AntennaSwitchPosition
        {
            get
            {
                return mAntennaSwitchPosition;
            }
        }

        public KnownLocator Locator
        {
            get
            {
                return mLocator;
            }
        }

        public List<CalibrationResultData> CalibrationResultData
        {
            get
            {
                // Returns a new list on each call, so adding to or removing from it leaves the
                // record's own list unchanged.
                return new List<CalibrationResultData>(mResultData);
            }
        }

		public override void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			info.AddValue("CalibrationResultRecordVersion", VERSION);
			info.AddValue("ReportingSystemId", mReportingSystemId);
			info.AddValue("CalibrationSoftwareVersion", mCalibrationSoftwareVersion);
			info.AddValue("Date", mDate);
			info.AddValue("Result", mResult);
			info.AddValue("AntennaSwitchPosition", mAntennaSwitchPosition);
			info.AddValue("Locator", mLocator);
			info.AddValue("ResultData", mResultData);
			base.GetObjectData (info, context);
		}
    }
}

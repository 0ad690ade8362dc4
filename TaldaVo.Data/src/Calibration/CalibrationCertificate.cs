/*
 * Holds one fixed calibration record on top of a DatabaseItem id: the reporting system id, serial
 * number, device name, calibrator software version, UTC time and pass/fail result. Values are set
 * once, either by the public constructor or by the serialization constructor, and then only read.
 * GetObjectData writes each field under the same key that the serialization constructor reads,
 * plus a format number, and then lets the base class add its own data. Any key renamed in one of
 * these two methods must be renamed in the other.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Calibration
{
    [Serializable]
    public class CalibrationCertificate : DatabaseItem
    {
        /// <summary>
        /// Format number written under "CalibrationCertificateVersion"; the serialization
        /// constructor reads that key back.
        /// </summary>
        private const Int32 VERSION = 1;
        private readonly String mCalibratorSoftwareVersion;
        private readonly String mDeviceName;
        private readonly Boolean mPassed;
        private readonly Int32 mReportingSystemId;
        private readonly String mSerialNumber;
        private readonly DateTime mUtcDateTime;

        public CalibrationCertificate(Int32 databaseId, 
                                      Int32 reportingSystemId, 
                                      String serialNumber, 
                                      String deviceName,
                                      String calibratorSoftwareVersion,
                                      DateTime utcDateTime,
                                      Boolean passed) : base (databaseId)
        {
            mReportingSystemId = reportingSystemId;
            mSerialNumber = serialNumber;
            mDeviceName = deviceName;
            mCalibratorSoftwareVersion = calibratorSoftwareVersion;
            // Local times are shifted to UTC, Unspecified times are treated as local and shifted,
            // and Utc times are kept as they are; for example, 10:00 local in a UTC+2 zone is
            // stored as 08:00 UTC.
            mUtcDateTime = utcDateTime.ToUniversalTime();
            mPassed = passed;
        }

        /// <summary>
        /// The base constructor restores the database id first; each Get call below throws
        /// SerializationException if its key is absent from the stream.
        /// </summary>
        protected CalibrationCertificate(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // first version
            Int32 version = 0;
            version = info.GetInt32("CalibrationCertificateVersion");

            mReportingSystemId = info.GetInt32("ReportingSystemId");
            mSerialNumber = info.GetString("SerialNumber");
            mDeviceName =  info.GetString("DeviceName");
            mCalibratorSoftwareVersion = info.GetString("CalibratorSoftwareVersion");
            // The stored value was written from mUtcDateTime, so a stream produced by
            // GetObjectData already holds the UTC form.
            mUtcDateTime = info.GetDateTime("UtcDateTime");
            mPassed = info.GetBoolean("Passed");
        }

        public Int32 ReportingSystemId
        {
            get { return mReportingSystemId; }
        }

        public String SerialNumber
        {
            get { return mSerialNumber; }
        }

        public String DeviceName
        {
            get { return mDeviceName; }
        }

        public String CalibratorSoftwareVersion
        {
            get { return mCalibratorSoftwareVersion; }
        }

        public DateTime UtcDateTime
        {
            get { return mUtcDateTime; }
        }

        public Boolean Passed
        {
            get { return mPassed; }
        }

        /// <summary>
        /// This class's values are added first and the base data afterwards, under keys that must
        /// match those read by the serialization constructor.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("CalibrationCertificateVersion", VERSION);
            info.AddValue("ReportingSystemId", mReportingSystemId);
            info.AddValue("SerialNumber", mSerialNumber);
            info.AddValue("DeviceName", mDeviceName );
            info.AddValue("CalibratorSoftwareVersion", mCalibratorSoftwareVersion );
            info.AddValue("UtcDateTime", mUtcDateTime);
            info.AddValue("Passed", mPassed);

            base.GetObjectData(info, context);
        }

    }
}

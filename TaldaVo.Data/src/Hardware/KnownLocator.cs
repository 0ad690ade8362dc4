using System;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;



namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// An entity class encapsulating the attributes required to create a known locator in the database.
    /// </summary>
    [Serializable]
    public class KnownLocator : DatabaseItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the KnownLocator class.
        /// </summary>
        /// <param name="databaseId">The database ID of the object.</param>
        /// <param name="hardwareVersionId">The database ID of the hardware version.</param>
        /// <param name="knownLocator">The known locator.</param>
        /// <param name="knownAntenna">The known antenna.</param>
        /// <param name="goldHardwareVersionId">The database ID of the gold hardware version.</param>
        /// <param name="deviceName">The name of the device.</param>
        /// <param name="reportingSystemId">The database ID of the reporting system.</param>
        public KnownLocator(int databaseId, int hardwareVersionId, KnownHardware knownLocator, KnownHardware knownAntenna, int goldHardwareVersionId, string deviceName, int reportingSystemId)
            :base(databaseId)
        {
            // The locator and antenna passed in are kept as given; the constructor does not
            // replace null values with the field defaults.
            mHardwareVersionId = hardwareVersionId;
            mKnownLocator = knownLocator;
            mKnownAntenna = knownAntenna;
            mCalibrationGoldHardwareVersionId = goldHardwareVersionId;
            mDeviceName = deviceName;
            mReportingSystemId = reportingSystemId;
        }

        /// <summary>
        /// Initializes a new instance of the KnownLocator class with serialized data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        protected KnownLocator(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Get the version.
            int databaseKnownLocatorVersion = info.GetInt32("KnownLocatorVersion");

            // Deserialize data.
            mHardwareVersionId = info.GetInt32("HardwareVersionId");
            // The field initializers for mKnownLocator and mKnownAntenna also run before this
            // constructor body, and are then overwritten by the deserialized values.
            mKnownLocator = (KnownHardware)info.GetValue("KnownLocator", typeof(KnownHardware));
            mKnownAntenna = (KnownHardware)info.GetValue("KnownAntenna", typeof(KnownHardware));
            mCalibrationGoldHardwareVersionId = info.GetInt32("CalibrationGoldHardwareVersionId");
            // GetString returns null if a null device name was serialized.
            mDeviceName = info.GetString("DeviceName");
            mReportingSystemId = info.GetInt32("ReportingSystemId");
        }

        #endregion

        /// <summary>
        /// Gets the hardware version ID.
        /// </summary>
        public int HardwareVersionId
        {
            get { return mHardwareVersionId; }
        }

        /// <summary>
        /// Gets the known locator.
        /// </summary>
        public KnownHardware Locator
        {
            get { return mKnownLocator; }
        }

        /// <summary>
        /// Gets the known antenna.
        /// </summary>
        public KnownHardware Antenna
        {
            get { return mKnownAntenna; }
        }

        /// <summary>
        /// Gets the required gold hardware version ID.
        /// </summary>
        public int RequiredGoldHardwareVersionId
        {
            get { return mCalibrationGoldHardwareVersionId; }
        }

        /// <summary>
        /// Gets the device name.
        /// </summary>
        public string DeviceName
        {
            get { return mDeviceName; }
        }

        /// <summary>
        /// Gets the reporting system ID.
        /// </summary>
        public int ReportingSystemId
        {
            get { return mReportingSystemId; }
        }
        
        /// <summary>
        /// A method to populate and object with data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Data version.
            info.AddValue("KnownLocatorVersion", VERSION);

            // Serialize data
            info.AddValue("HardwareVersionId", mHardwareVersionId);
            // The nested KnownHardware objects are serialized as part of this object's graph.
            info.AddValue("KnownLocator", mKnownLocator);
            info.AddValue("KnownAntenna", mKnownAntenna);
            info.AddValue("CalibrationGoldHardwareVersionId", mCalibrationGoldHardwareVersionId);
            info.AddValue("DeviceName", mDeviceName);
            info.AddValue("ReportingSystemId", mReportingSystemId);

            // Serialize base items.
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Gets a typed deep copy of the current class instance.
        /// </summary>
        /// <returns>A typed deep copy of the current class instance.</returns>
        public KnownLocator Copy()
        {
            // The copy holds separate KnownHardware objects because the whole object graph is
            // copied.
            return GeneralUtilities.GetCopy<KnownLocator>(this);
        }
        
        #region Private member variables

        /// <summary>
        /// Private version of hardware version ID.
        /// </summary>
        private readonly int mHardwareVersionId;

        /// <summary>
        /// A private version of the known locator.
        /// </summary>
        private readonly KnownHardware mKnownLocator = new KnownHardware(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString);

        /// <summary>
        /// A private version of the known antenna.
        /// </summary>
        private readonly KnownHardware mKnownAntenna = new KnownHardware(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString);

        /// <summary>
        /// A private version of the gold hardwareVersionId.
        /// </summary>
        private readonly int mCalibrationGoldHardwareVersionId;

        /// <summary>
        /// A private version of the device name.
        /// </summary>
        private readonly string mDeviceName;

        /// <summary>
        /// A private version of the reporting system ID.
        /// </summary>
        private readonly int mReportingSystemId;

        /// <summary>
        /// The version of the class used in the serialization file.
        /// </summary>
        private const int VERSION = 1;

        #endregion
    }
}

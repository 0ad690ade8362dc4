using System;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;



namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// An entity class associated with the attributes need to create a known device in the database.
    /// </summary>
    [Serializable]
    public class KnownHardware : DatabaseItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the KnownHardware class.
        /// </summary>
        /// <param name="databaseId">The database ID of the object.</param>
        /// <param name="deviceVersionId">The database ID of the device version.</param>
        /// <param name="serialNumber">The serial number of the device.</param>
        public KnownHardware(int databaseId, int deviceVersionId, string serialNumber)
            : base(databaseId)
        {
            // No check is made on the device version ID; InvalidInt is used to mean none set.
            m_deviceVersionId = deviceVersionId;

            // Null or empty serial numbers are normalized to InvalidString, so callers can compare
            // with that value instead of testing for null.
            if (false == string.IsNullOrEmpty(serialNumber))
            {
                m_serialNumber = serialNumber;
            }
            else
            {
                m_serialNumber = TaldaVo.Common.GeneralUtilities.InvalidString;
            }
        }

        /// <summary>
        /// Initializes a new instance of the KnownHardware class with serialized data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        protected KnownHardware(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Get the version.
            int databaseKnownHardwareVersion = info.GetInt32("KnownHardwareVersion");

            // Deserialize data.
            m_deviceVersionId = info.GetInt32("DeviceVersionId");
            // Deserialization skips the normalization and stores whatever string was serialized.
            m_serialNumber = info.GetString("SerialNumber");
        }

        #endregion

        /// <summary>
        /// Gets and sets the device version ID.
        /// </summary>
        public int DeviceVersionId
        {
            get { return m_deviceVersionId; }
            set { m_deviceVersionId = value; }
        }

        /// <summary>
        /// Gets and sets the serial number.
        /// </summary>
        public string SerialNumber
        {
            get { return m_serialNumber; }
            set
            {
                // Follows the same normalization rule as the constructor.
                if (false == string.IsNullOrEmpty(value))
                {
                    m_serialNumber = value;
                }
                else
                {
                    m_serialNumber = TaldaVo.Common.GeneralUtilities.InvalidString;
                }
            }
        }
        
        /// <summary>
        /// A method to populate and object with data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Data version.
            info.AddValue("KnownHardwareVersion", VERSION);

            // Serialize data
            info.AddValue("DeviceVersionId", m_deviceVersionId);
            info.AddValue("SerialNumber", m_serialNumber);

            // Serialize base items.
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Gets a typed deep copy of the current class instance.
        /// </summary>
        /// <returns>A typed deep copy of the current class instance.</returns>
        public KnownHardware Copy()
        {
            return GeneralUtilities.GetCopy<KnownHardware>(this);
        }
        
        #region Private member variables

        /// <summary>
        /// Private version of device version ID.
        /// </summary>
        private int m_deviceVersionId;

        /// <summary>
        /// A private version of the serial number.
        /// </summary>
        private string m_serialNumber;

        /// <summary>
        /// The version of the class used in the serialization file.
        /// </summary>
        private const int VERSION = 1;

        #endregion


        #region Static Propertites

        /// <summary>
        /// Gets the empty instance of the KnownHardware class.
        /// </summary>
        public static KnownHardware Empty
        {
            // Each access returns a new mutable instance, so changing one Empty value does not
            // affect other callers.
            get { return new KnownHardware(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString); }
        }

        #endregion
    }
}

using System;
using System.Runtime.Serialization;
using TaldaVo.Common;
namespace TaldaVo.Data.Calibration
{
    /// <summary>
    /// Self-calibration merit targets for one frequency. The values are immutable once constructed.
    /// </summary>
    [Serializable]
    public class SelfCalMeritData : LoggingClassBase, ISerializable
    {
        private const int VERSION = 1;
        private readonly int mFrequency;
        private readonly int mFrequencyId;
        private readonly double mMeritTarget0;
        private readonly double mMeritTarget1;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelfCalMeritData"/> class.
        /// </summary>
        /// <param name="frequencyId">The frequency id.</param>
        /// <param name="frequency">The frequency.</param>
        /// <param name="meritTarget0">The merit target 0.</param>
        /// <param name="meritTarget1">The merit target 1.</param>
        public SelfCalMeritData(int frequencyId, int frequency, double meritTarget0, double meritTarget1)
            : base(LoggingLibrary.DataObject, "SelfCalMeritData")
        {
            mFrequencyId = frequencyId;
            mFrequency = frequency;
            mMeritTarget0 = meritTarget0;
            mMeritTarget1 = meritTarget1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelfCalMeritData"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data. </param><param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization. </param><exception cref="T:System.Runtime.Serialization.SerializationException">The class name is null or <see cref="P:System.Runtime.Serialization.SerializationInfo.ClassName"/> is zero. </exception><exception cref="T:System.Security.SecurityException">The caller does not have the required permission. </exception>
        protected SelfCalMeritData(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            int version = 0;
            // The version is read but not yet used; it is there so the layout can change later.
            version = info.GetInt32("SelfCalMeritDataVersion");
            mFrequencyId = info.GetInt32("FrequencyId");
            mFrequency = info.GetInt32("Frequency");
            mMeritTarget0 = info.GetDouble("MeritTarget0");
            mMeritTarget1 = info.GetDouble("MeritTarget1");
        }

        public double MeritTarget0
        {
            get { return mMeritTarget0; }
        }

        public double MeritTarget1
        {
            get { return mMeritTarget1; }
        }

        public int FrequencyId
        {
            get { return mFrequencyId; }
        }

        public int Frequency
        {
            get { return mFrequency; }
        }

        /// <summary>
        /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param><param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param><exception cref="T:System.Security.SecurityException">The caller does not have the required permission. </exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The keys must stay identical to the ones read in the serialization constructor.
            info.AddValue("SelfCalMeritDataVersion", VERSION);
            info.AddValue("FrequencyId", mFrequencyId);
            info.AddValue("Frequency", mFrequency);
            info.AddValue("MeritTarget0", mMeritTarget0);
            info.AddValue("MeritTarget1", mMeritTarget1);
            base.GetObjectData(info, context);
        }
    }
}

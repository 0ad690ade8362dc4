/*
 * Immutable record of one calibration reading: a frequency with its id, whether the signal was
 * attenuated, and the value read on a numbered channel. The public constructor sets every field
 * once, and read-only properties expose them. For binary serialization, GetObjectData writes a
 * format number and then each field under a fixed key, and the protected constructor reads the
 * same keys back. The key strings in the two places must therefore stay identical.
 */
namespace TaldaVo.Data.Calibration
{
    using System;
    using System.Runtime.Serialization;
    using TaldaVo.Common;
    using TaldaVo.Data.Hardware;



    [Serializable]
    public class CalibrationResultData : LoggingClassBase, ISerializable
    {

        /// <summary>
        /// Format number stored under CalibrationResultDataVersion ahead of the field entries.
        /// </summary>
        const int VERSION = 1;

        readonly bool mAttenuated;
        readonly int mChannelNumber;
        readonly double mChannelValue;
        readonly int mFrequency;

        readonly int mFrequencyId;


        public CalibrationResultData(int frequencyId, int frequency, bool attenuated,
                                     int channelNumber, double channelValue)
            : base(LoggingLibrary.TaldaVoData, "CalibrationResultData")
        {
            mFrequencyId = frequencyId;
            mFrequency = frequency;
            mAttenuated = attenuated;
            mChannelNumber = channelNumber;
            mChannelValue = channelValue;
        }


        /// <summary>
        /// The formatter calls this on deserialization. The base constructor reads its own entries
        /// first, and then each field is read by the key GetObjectData used. SerializationInfo
        /// throws if a key is absent, so data written without one of these entries cannot be
        /// loaded.
        /// </summary>
        protected CalibrationResultData(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            int version = 0;

            version = info.GetInt32("CalibrationResultDataVersion");

            mFrequencyId = info.GetInt32("FrequencyId");
            mFrequency = info.GetInt32("Frequency");
            mAttenuated = info.GetBoolean("Attenuated");
            mChannelNumber = info.GetInt32("ChannelNumber");
            mChannelValue = info.GetDouble("ChannelValue");
        }


        public int FrequencyId
        {
            get { return mFrequencyId; }
        }


        public int Frequency
        {
            get { return mFrequency; }
        }


        public bool Attenuated
        {
            get { return mAttenuated; }
        }


        public int ChannelNumber
        {
            get { return mChannelNumber; }
        }


        public double ChannelValue
        {
            get { return mChannelValue; }
        }


        #region ISerializable Members

        /// <summary>
        /// This class's entries are added before the base adds its own to the same
        /// SerializationInfo. AddValue throws on a duplicate name, so these keys must not match any
        /// key the base class writes.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("CalibrationResultDataVersion", VERSION);

            info.AddValue("FrequencyId", mFrequencyId);
            info.AddValue("Frequency", mFrequency);
            info.AddValue("Attenuated", mAttenuated);
            info.AddValue("ChannelNumber", mChannelNumber);
            info.AddValue("ChannelValue", mChannelValue);

            base.GetObjectData(info, context);
        }

        #endregion
    }
}

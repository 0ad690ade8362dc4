/*
 * Carries one calibration value for a frequency and channel pair and supports binary
 * serialization. The public constructor sets the three values. The protected constructor restores
 * them, along with the CalibrationMatrixDataVersion number, from the keys that GetObjectData
 * writes.
 */
using System;
using System.Runtime.Serialization;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Calibration
{
    [Serializable]
    public class CalibrationMatrix : DatabaseItem
    {
        private const Int32 VERSION = 1;

        private Int32 mFrequency;
        private Int32 mChannel;
        private Double mChannelValue;

        /// <summary>
        /// Chains to the parameterless DatabaseItem constructor, so no database id is supplied
        /// here. The serialization constructor instead restores base state through base(info,
        /// context).
        /// </summary>
        public CalibrationMatrix(Int32 frequency, Int32 channel, Double channelValue)
        {
            mFrequency = frequency;
            mChannel = channel;
            mChannelValue = channelValue;
        }

        protected CalibrationMatrix(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            int version = info.GetInt32("CalibrationMatrixDataVersion");

            mFrequency = info.GetInt32("Frequency");
            mChannel = info.GetInt32("Channel");
            mChannelValue = info.GetDouble("ChannelValue");
        }

        public Int32 Frequency
        {
            get
            {
                return mFrequency;
            }
        }

        public Int32 Channel
        {
            get
            {
                return mChannel;
            }
        }

        public Double ChannelValue
        {
            get
            {
                return mChannelValue;
            }
        }

        /// <summary>
        /// Key names must match the ones read in the protected constructor. The base data is added
        /// after this class's values.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("CalibrationMatrixDataVersion", VERSION);

            info.AddValue("Frequency", mFrequency);
            info.AddValue("Channel", mChannel);
            info.AddValue("ChannelValue", mChannelValue);

            base.GetObjectData(info, context);
        }
    }
}

/*
 * Holds one immutable set of calibration error limits: a hardware version id, a frequency id, a
 * background noise level and the maximum ball and gradient errors. Values are fixed at
 * construction, either by the public constructor or from a serialization stream, and are exposed
 * only through getters. GetObjectData and the protected constructor form a pair that must use the
 * same key names, because SerializationInfo looks values up by name and not by position.
 */
using System;
using System.Runtime.Serialization;
using TaldaVo.Common;
using TaldaVo.Data.Base;
using TaldaVo.Data.Hardware;

namespace TaldaVo.Data.Calibration
{
    [Serializable]
    public class CalibrationErrorLimits : DatabaseItem
    {
        /// <summary>
        /// Format number for this class, written under CalibrationErrorLimitsVersion and kept apart
        /// from anything the base class writes.
        /// </summary>
        private const Int32 VERSION = 1;

        private readonly Int32 mBackgroundNoise;
        private readonly Int32 mFrequencyId;
        private readonly Int32 mHardwareVersionId;
        private readonly Double mMaximumBallError;
        private readonly Double mMaximumGradientError;

        /// <summary>
        /// Passes databaseId to DatabaseItem and stores the rest without any checks, so any int or
        /// double is accepted, including negative values.
        /// </summary>
        public CalibrationErrorLimits(Int32 databaseId, Int32 hardwareVersionId, Int32 frequencyId, Int32 backgroundNoise, Double maximumBallError, Double maximumGradientError)
            : base(databaseId)
        {
            mHardwareVersionId = hardwareVersionId;
            mFrequencyId = frequencyId;
            mBackgroundNoise = backgroundNoise;
            mMaximumBallError = maximumBallError;
            mMaximumGradientError = maximumGradientError;
        }

        protected CalibrationErrorLimits(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Int32 version = 0;
            version = info.GetInt32("CalibrationErrorLimitsVersion");

            mHardwareVersionId = info.GetInt32("HardwareVersionId");
            mFrequencyId = info.GetInt32("FrequencyId");
            mBackgroundNoise = info.GetInt32("BackgroundNoise");
            mMaximumBallError = info.GetDouble("MaximumBallError");
            mMaximumGradientError = info.GetDouble("MaximumGradientError");
        }

        public Int32 HardwareVersionId
        {
            get
            {
                return mHardwareVersionId;
            }
        }

        public Int32 FrequencyId
        {
            get
            {
                return mFrequencyId;
            }
        }

        public Int32 BackgroundNoise
        {
            get
            {
                return mBackgroundNoise;
            }
        }

        public Double MaximumBallError
        {
            get
            {
                return mMaximumBallError;
            }
        }

        public Double MaximumGradientError
        {
            get
            {
                return mMaximumGradientError;
            }
        }

		/// <summary>
		/// Writes this class's fields and then lets DatabaseItem add its own. A key renamed here
		/// must also be renamed in the deserializing constructor.
		/// </summary>
		public override void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			info.AddValue("CalibrationErrorLimitsVersion", VERSION);
			info.AddValue("HardwareVersionId", mHardwareVersionId);
			info.AddValue("FrequencyId", mFrequencyId);
			info.AddValue("BackgroundNoise", mBackgroundNoise);
			info.AddValue("MaximumBallError", mMaximumBallError);
			info.AddValue("MaximumGradientError", mMaximumGradientError);
			base.GetObjectData (info, context);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using TaldaVo.Common;



namespace TaldaVo.Data.Calibration
{
    /// <summary>
    /// A class containing calibration error and coefficient limits.
    /// </summary>
    [Serializable]
    public class CalibrationValidationData : LoggingClassBase, ISerializable
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the CalibrationValidationData class.
        /// </summary>
        /// <param name="hardwareVersionId">The database ID of the hardware version.</param>
        /// <param name="errorLimits">The error limits.</param>
        /// <param name="coefficientLimits">The coefficient limits.</param>
        public CalibrationValidationData(int hardwareVersionId, Dictionary<int, CalibrationErrorLimits> errorLimits, Dictionary<int, CalibrationCoefficientLimits> coefficientLimits)
            : base(LoggingLibrary.Hardware, "CalibrationValidationData")
        {
            // Fields are assigned before the null checks, but a throw leaves no usable object
            // behind.
            mHardwareVersionId = hardwareVersionId;
            mErrorLimits = errorLimits;
            mCoefficientLimits = coefficientLimits;

            // Sanitize the collections.
            if (null == mErrorLimits)
            {
                // Since these objects cannot be serialized, throw an exception.
                throw new ArgumentNullException("mErrorLimits", "Cannot instantiated with null error limits");
            }

            // Both dictionaries must be non-null, so the getters below can copy them without a
            // null check.
            if (null == mCoefficientLimits)
            {
                // Since these objects cannot be serialized, throw an exception.
                throw new ArgumentNullException("mCoefficientLimits", "Cannot instantiated with null coefficient limits");
            }
        }

        /// <summary>
        /// Initializes a new instance of the CalibrationValidationData class with serialized data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        protected CalibrationValidationData(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Deserialize the version number.
            int databaseCalibrationValidationVersion = 0;
            // The version is read but not checked; the fields below are read the same way for
            // every version.
            databaseCalibrationValidationVersion = info.GetInt32("CalibrationValidationDataVersion");

            // Deserialize data into the object.
            mHardwareVersionId = info.GetInt32("HardwareVersionId");
            // The dictionaries are restored through the serialization graph, so their limit value
            // types must be serializable too.
            mErrorLimits = (Dictionary<int, CalibrationErrorLimits>)info.GetValue("ErrorLimits", typeof(Dictionary<int, CalibrationErrorLimits>));
            mCoefficientLimits = (Dictionary<int, CalibrationCoefficientLimits>)info.GetValue("CoefficientLimits", typeof(Dictionary<int, CalibrationCoefficientLimits>));
        }

        #endregion

        #region Public members

        /// <summary>
        /// Gets the harware version ID.
        /// </summary>
        public int HardwareVersionId
        {
            get { return mHardwareVersionId; }
        }

        /// <summary>
        /// Gets the calibration error limits.
        /// </summary>
        public Dictionary<int, CalibrationErrorLimits> ErrorLimits
        {
            // Returns a shallow copy: callers can add or remove keys without affecting this
            // object, but the limit objects themselves are shared.
            get { return new Dictionary<int, CalibrationErrorLimits>(mErrorLimits); }
        }

        /// <summary>
        /// Gets the calibration coefficient limits.
        /// </summary>
        public Dictionary<int, CalibrationCoefficientLimits> CoefficientLimits
        {
            get { return new Dictionary<int, CalibrationCoefficientLimits>(mCoefficientLimits); }
        }

        #endregion

        #region LoggingClasseBase members

        /// <summary>
        /// A method to populate and object with data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Data version.
            info.AddValue("CalibrationValidationDataVersion", VERSION);

            // Serialize data.
            info.AddValue("HardwareVersionId", mHardwareVersionId);
            // The internal dictionaries are serialized directly, not the copies returned by the
            // getters.
            info.AddValue("ErrorLimits", mErrorLimits);
            info.AddValue("CoefficientLimits", mCoefficientLimits);

            // Serialize base items.
            base.GetObjectData(info, context);
        }

        #endregion
        
        #region Private member variables

        /// <summary>
        /// The private version of the error limits.
        /// </summary>
        private readonly Dictionary<int, CalibrationErrorLimits> mErrorLimits;

        /// <summary>
        /// The private version of the coefficient limits.
        /// </summary>
        private readonly Dictionary<int, CalibrationCoefficientLimits> mCoefficientLimits;

        /// <summary>
        /// The private version of the hardware version ID.
        /// </summary>
        private readonly int mHardwareVersionId;

        /// <summary>
        /// The version of the class used in the serialization file.
        /// </summary>
        private const int VERSION = 1;

        #endregion
    }
}

/*
 * Holds one functional test result: frequency, depth range, rotational variance, signal strength,
 * the owning suite id and three separate failure flags. An instance is built either from explicit
 * values or from a SerializationInfo. GetObjectData writes under the same keys the serialization
 * constructor reads, and then lets the base class add its own entries. The measured values are
 * fixed once built, while the three flags can still be changed through their setters and are
 * combined by Failed.
 */
using System;
using System.Runtime.Serialization;
using TaldaVo.Data.Base;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// One QC functional test measurement. Depths and rotational variance are in millimetres, and
    /// each check has its own failure flag.
    /// </summary>
    [Serializable]
    public class QcFunctionalTest : DatabaseItem
    {
        #region Constructors
        /// <summary>
        /// The boolean parameters come in the order depth, rotational variance, signal strength,
        /// which differs from the field declaration order, so positional callers must follow this
        /// signature exactly.
        /// </summary>
        public QcFunctionalTest(Int32 databaseId, Int32 funcTestSuiteId, String frequency, Int32 depthMin_mm, Int32 depthMax_mm, Int32 rotationalVar_mm, Int32 signalStrength, Boolean depthCheckFailed, Boolean rotationalVarFailed, Boolean signalStrFailed)
            : base(databaseId)
        {
            m_frequency = frequency;
            m_depthMin_mm = depthMin_mm;
            m_depthMax_mm = depthMax_mm;
            m_rotationalVar_mm = rotationalVar_mm;
            m_signalStrength = signalStrength;
            this.m_functionalTestSuiteId = funcTestSuiteId;
            this.m_signalStrCheckFailed = signalStrFailed;
            this.m_rotationalVarCheckFailed = rotationalVarFailed;
            this.m_depthCheckFailed = depthCheckFailed;
            // Both constructors set ClassName after the base constructor has run, so an object
            // rebuilt from a stream carries the same name as one built from values.
            ClassName = "QcFunctionalTest";
        }

        /// <summary>
        /// The base part is restored first through base(info, context), and then this class reads
        /// its own keys. A key missing from the stream makes the read throw instead of leaving a
        /// default value.
        /// </summary>
        public QcFunctionalTest(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ClassName = "QcFunctionalTest";
            // The version is stored as a double (1.0) here, unlike the Int32 versions in the other
            // classes; its type must match on both sides.
            Double version = info.GetDouble("QcFunctionalTestVersion");
            this.m_frequency = (String)info.GetValue("Frequency", typeof(String));
            // The stored keys drop the _mm suffix of the field names, but the values are still
            // millimetres.
            this.m_depthMin_mm = (Int32)info.GetValue("DepthMin", typeof(Int32));
            this.m_depthMax_mm = (Int32)info.GetValue("DepthMax", typeof(Int32));
            this.m_rotationalVar_mm = (Int32)info.GetValue("RotationalVar", typeof(Int32));
            this.m_signalStrength = (Int32)info.GetValue("SignalStrength", typeof(Int32));
            // This key matches the property name QcFunctionalTestSuiteId rather than the field
            // name.
            this.m_functionalTestSuiteId = (Int32)info.GetValue("QcFunctionalTestSuiteId", typeof(Int32));
            this.m_signalStrCheckFailed = (Boolean)info.GetValue("SignalStrCheckFailed", typeof(Boolean));
            this.m_depthCheckFailed = (Boolean)info.GetValue("DepthCheckFailed", typeof(Boolean));
            this.m_rotationalVarCheckFailed = (Boolean)info.GetValue("RotationalVarCheckFailed", typeof(Boolean));
        }
        #endregion // Constructors

        #region Member Variables
        private const Double VERSION = 1.0;
        private String m_frequency;
        private Int32 m_depthMin_mm;
        private Int32 m_depthMax_mm;
        private Int32 m_rotationalVar_mm;
        private Int32 m_signalStrength;
        private Int32 m_functionalTestSuiteId;
        /// <summary>
        /// The three flags are independent, and nothing else in the class sets them apart from the
        /// constructors and setters.
        /// </summary>
        private Boolean m_depthCheckFailed, m_rotationalVarCheckFailed, m_signalStrCheckFailed;
        #endregion // Member Variables

        #region Properties
        /// <summary>
        /// True when any of the three checks failed.
        /// </summary>
        public Boolean Failed
        {
            get
            {
                // Failed is computed on each read rather than stored, so a setter change shows up
                // at once; for example, only rotational variance failed gives true, and all three
                // false gives false.
                return this.m_rotationalVarCheckFailed || this.m_signalStrCheckFailed || this.m_depthCheckFailed;
            }
        }

        /// <summary>
        /// Only the failure flags have setters, so a result can be re-judged without altering its
        /// measurements.
        /// </summary>
        public Boolean RotationalVarianceCheckFailed
        {
            get { return this.m_rotationalVarCheckFailed; }
            set { this.m_rotationalVarCheckFailed = value; }
        }

        public Boolean SignalStrengthCheckFailed
        {
            get { return this.m_signalStrCheckFailed; }
            set { this.m_signalStrCheckFailed = value; }
        }

        public Boolean DepthCheckFailed
        {
            get { return this.m_depthCheckFailed; }
            set { this.m_depthCheckFailed = value; }
        }

        /// <summary>
        /// The depth bounds are returned exactly as they were given; nothing here checks that
        /// DepthMin is at most DepthMax.
        /// </summary>
        public Int32 DepthMax
        {
            get { return this.m_depthMax_mm; }
        }

        public Int32 DepthMin
        {
            get { return this.m_depthMin_mm; }
        }

        public Int32 RotationalVariance
        {
            get { return this.m_rotationalVar_mm; }
        }

        public Int32 SignalStrength
        {
            get { return this.m_signalStrength; }
        }

        public Int32 QcFunctionalTestSuiteId
        {
            get { return this.m_functionalTestSuiteId; }
        }

        public Int32 QcFunctionalTestId
        {
            // This is the same value as the database item id.
            get { return this.ItemId; }
        }

        public String Frequency
        {
            get { return this.m_frequency; }
        }
        #endregion // Properties

        #region Public Methods
        /// <summary>
        /// SerializationInfo rejects a name added twice, so no key written here may share a name
        /// with a key the base class writes.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The keys written here must match the ones read in the serialization constructor.
            info.AddValue("QcFunctionalTestVersion", VERSION);
            info.AddValue("Frequency", this.m_frequency);
            info.AddValue("DepthMin", this.m_depthMin_mm);
            info.AddValue("DepthMax", this.m_depthMax_mm);
            info.AddValue("RotationalVar", this.m_rotationalVar_mm);
            info.AddValue("SignalStrength", this.m_signalStrength);
            info.AddValue("QcFunctionalTestSuiteId", this.m_functionalTestSuiteId);
            info.AddValue("SignalStrCheckFailed", this.m_signalStrCheckFailed);
            info.AddValue("DepthCheckFailed", this.m_depthCheckFailed);
            info.AddValue("RotationalVarCheckFailed", this.m_rotationalVarCheckFailed);
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// The copy holds the current flag values, including any changed through the setters,
        /// because GetObjectData writes the fields as they are at that moment.
        /// </summary>
        public QcFunctionalTest Copy()
        {
            // The copy is made through the serialization round trip in GetCopy.
            return GeneralUtilities.GetCopy(this);
        }
        #endregion // Public Methods
    }
}

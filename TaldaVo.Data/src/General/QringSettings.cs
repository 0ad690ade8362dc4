using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.General
{
    /// <summary>
    ///     Represents a DataObject object that holds specific QRing settings from a data source.
    /// </summary>
    [Serializable]
    public class QringSettings : DatabaseItem
    {
        /// <summary>
        /// Written under QringSettingsVersion to identify the serialized layout.
        /// </summary>
        private const int VERSION = 1;

        private readonly int mFrequency;
        private readonly int mFrequencyId;
        private readonly int mHardwareVersionId;
        private readonly int mOutputLevel;
        private readonly int mReportingSystemId;
        private readonly int mTestTypeId;

        /// <summary>
        ///     Instantiate an instance of a QringSettings.
        /// </summary>
        /// <param name="databaseId">
        ///     The database ID of this object.
        /// </param>
        /// <param name="reportingSystemId">
        ///     The ID of the reporting system.
        /// </param>
        /// <param name="hardwareVersionId">
        ///     The ID of the hardware version.
        /// </param>
        /// <param name="testTypeId">
        ///     The ID of the test type.
        /// </param>
        /// <param name="frequencyId">
        ///     The ID of the frequency.
        /// </param>
        /// <param name="frequency">
        ///     The frequency value.
        /// </param>
        /// <param name="outputLevel">
        ///     The output level.
        /// </param>
        public QringSettings( int databaseId, int reportingSystemId, int hardwareVersionId,
                              int testTypeId, int frequencyId, int frequency, int outputLevel )
            : base( databaseId )
        {
            mReportingSystemId = reportingSystemId;
            mHardwareVersionId = hardwareVersionId;
            mTestTypeId = testTypeId;
            mFrequencyId = frequencyId;
            // Both the frequency id and the raw frequency value are stored; they are not derived
            // from each other.
            mFrequency = frequency;
            mOutputLevel = outputLevel;
        }

        /// <summary>
        ///     Restores a QringSettings object from a SerializationInfo and StreamingContext.
        /// </summary>
        /// <param name="info">The SerializationInfo object.</param>
        /// <param name="context">The StreamingContext object.</param>
        protected QringSettings( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
            // The version is read but not used to choose a layout. Every key below must be present
            // or GetInt32 throws.
            int version = 0;

            // The keys must match the names in GetObjectData exactly. Renaming one breaks reading
            // of data serialized earlier.
            version = info.GetInt32( "QringSettingsVersion" );
            mReportingSystemId = info.GetInt32( "ReportingSystemId" );
            mHardwareVersionId = info.GetInt32( "HardwareVersionId" );
            mTestTypeId = info.GetInt32( "TestTypeId" );
            mFrequencyId = info.GetInt32( "FrequencyId" );
            mFrequency = info.GetInt32( "Frequency" );
            mOutputLevel = info.GetInt32( "OutputLevel" );
        }

        #region Properties

        /// <summary>
        ///     Exposes the reporting system ID of these settings.
        /// </summary>
        public int ReportingSystemId
        {
            get { return mReportingSystemId; }
        }

        /// <summary>
        ///     Exposes the hardware version ID of these settings.
        /// </summary>
        public int HardwareVersionId
        {
            get { return mHardwareVersionId; }
        }

        /// <summary>
        ///     Exposes the test type ID of these settings.
        /// </summary>
        public int TestTypeId
        {
            get { return mTestTypeId; }
        }

        /// <summary>
        ///     Exposes the frequency ID of these settings.
        /// </summary>
        public int FrequencyId
        {
            get { return mFrequencyId; }
        }

        /// <summary>
        ///     Exposes the frequency value of these settings.
        /// </summary>
        public int Frequency
        {
            get { return mFrequency; }
        }

        /// <summary>
        ///     Exposes the output level of these settings.
        /// </summary>
        public int OutputLevel
        {
            get { return mOutputLevel; }
        }

        #endregion

        /// <summary>
        ///     Serializes the QringSettings into a SerializationInfo.
        /// </summary>
        /// <param name="info">The SerializationInfo to be fille with data.</param>
        /// <param name="context">The StreamingContext representing the destination for the serialization.</param>
        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            // Add new fields under new keys and raise VERSION. The constructor reads each key
            // unconditionally.
            info.AddValue( "QringSettingsVersion", VERSION );
            info.AddValue( "ReportingSystemId", mReportingSystemId );
            info.AddValue( "HardwareVersionId", mHardwareVersionId );
            info.AddValue( "TestTypeId", mTestTypeId );
            info.AddValue( "FrequencyId", mFrequencyId );
            info.AddValue( "Frequency", mFrequency );
            info.AddValue( "OutputLevel", mOutputLevel );
            // The base fields are added last. The keys above must not collide with the base keys.
            base.GetObjectData( info, context );
        }
    }
}

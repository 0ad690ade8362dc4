using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Calibration
{
    /// <summary>
    ///     Represents a DataObject object that holds specific self cal merit records from a data source.
    /// </summary>
    [Serializable]
    public class SelfCalMeritRecord : DatabaseItem
    {
        private const int VERSION = 1;

        /// <summary>
        /// These initializers run only when the constructor does not assign the field. Both
        /// constructors assign every field, so the defaults are always overwritten.
        /// </summary>
        private readonly int mAntennaSwitchPosition = GeneralUtilities.InvalidInt;
        private readonly string mGoldSerialNumber = "";
        private readonly int mGoldVersionId = GeneralUtilities.InvalidInt;
        private readonly int mKnownHardwareId = GeneralUtilities.InvalidInt;
        private readonly int mReportingSystemId = GeneralUtilities.InvalidInt;
        private readonly Dictionary< int, SelfCalMeritData > mSelfCalData;
        private readonly DateTime mUtcTimeOfCal;

        /// <summary>
        ///     Instantiate an instance of a SelfCalMeritRecord.
        /// </summary>
        /// <param name="selfCalId">
        ///     The database ID of this object.
        /// </param>
        /// <param name="reportingSystemId">
        ///     The reporting system ID.
        /// </param>
        /// <param name="knownHardwareId">
        ///     The known hardware ID.
        /// </param>
        /// <param name="timeOfCal">
        ///     The time of cal.
        /// </param>
        /// <param name="antennaSwitchPosition">
        ///     The antenna switch position.
        /// </param>
        /// <param name="goldVersionId">
        ///     The gold version ID.
        /// </param>
        /// <param name="goldSerialNumber">
        ///     The gold serial number.
        /// </param>
        /// <param name="selfCalData">
        ///     The self cal merit data.
        /// </param>
        public SelfCalMeritRecord( int selfCalId, int reportingSystemId, int knownHardwareId,
                                   DateTime timeOfCal, int antennaSwitchPosition, int goldVersionId,
                                   string goldSerialNumber, Dictionary< int, SelfCalMeritData > selfCalData )
            : base( selfCalId )
        {
            mReportingSystemId = reportingSystemId;
            mKnownHardwareId = knownHardwareId;
            // The time is stored in UTC. A value of Unspecified kind is treated as local time and
            // shifted by ToUniversalTime.
            mUtcTimeOfCal = timeOfCal.ToUniversalTime();
            mAntennaSwitchPosition = antennaSwitchPosition;
            mGoldVersionId = goldVersionId;
            mGoldSerialNumber = goldSerialNumber;
            // The dictionary reference is kept, not copied. Changes the caller makes later, or
            // makes through SelfCalData, alter this record.
            mSelfCalData = selfCalData;
        }

        /// <summary>
        ///     Restores a SelfCalMeritRecord object from a SerializationInfo and StreamingContext.
        /// </summary>
        /// <param name="info">The SerializationInfo object.</param>
        /// <param name="context">The StreamingContext object.</param>
        protected SelfCalMeritRecord( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
            int version = 0;

            // The version is read but not acted on. Missing keys throw SerializationException.
            version = info.GetInt32( "SelfCalMeritRecordVersion" );
            mReportingSystemId = info.GetInt32( "ReportingSystemId" );
            mKnownHardwareId = info.GetInt32( "KnownHardwareId" );
            // UtcTimeOfCal is restored as stored, with no second conversion to UTC.
            mUtcTimeOfCal = info.GetDateTime( "UtcTimeOfCal" );
            mAntennaSwitchPosition = info.GetInt32( "AntennaSwitchPosition" );
            mGoldVersionId = info.GetInt32( "GoldVersionId" );
            mGoldSerialNumber = info.GetString( "GoldSerialNumber" );
            // The dictionary and its SelfCalMeritData values must be serializable for this round
            // trip to work.
            mSelfCalData =
                ( Dictionary< int, SelfCalMeritData > )
                info.GetValue( "SelfCalData", typeof ( Dictionary< int, SelfCalMeritData > ) );
        }

        #region Properties

        /// <summary>
        ///     Exposes the ID of the reporting system of this record.
        /// </summary>
        public int ReportingSystemId
        {
            get { return mReportingSystemId; }
        }

        /// <summary>
        ///     Exposes the ID of the known hardware of this record.
        /// </summary>
        public int KnownHardwareId
        {
            get { return mKnownHardwareId; }
        }

        /// <summary>
        ///     Exposes the time of cal of this record.
        /// </summary>
        public DateTime UtcTimeOfCal
        {
            get { return mUtcTimeOfCal; }
        }

        /// <summary>
        ///     Exposes the antenna switch position of this record.
        /// </summary>
        public int AntennaSwitchPosition
        {
            get { return mAntennaSwitchPosition; }
        }

        /// <summary>
        ///     Exposes the self cal data of this record.
        /// </summary>
        public Dictionary< int, SelfCalMeritData > SelfCalData
        {
            get { return mSelfCalData; }
        }

        #endregion

        /// <summary>
        ///     Serializes the SelfCalMeritRecord into a SerializationInfo.
        /// </summary>
        /// <param name="info">The SerializationInfo to be fille with data.</param>
        /// <param name="context">The StreamingContext representing the destination for the serialization.</param>
        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            info.AddValue( "SelfCalMeritRecordVersion", VERSION );
            info.AddValue( "ReportingSystemId", mReportingSystemId );
            info.AddValue( "KnownHardwareId", mKnownHardwareId );
            info.AddValue( "UtcTimeOfCal", mUtcTimeOfCal );
            info.AddValue( "AntennaSwitchPosition", mAntennaSwitchPosition );
            info.AddValue( "GoldVersionId", mGoldVersionId );
            info.AddValue( "GoldSerialNumber", mGoldSerialNumber );
            // The dictionary is serialized as an object graph, so every SelfCalMeritData value has
            // to be serializable too.
            info.AddValue( "SelfCalData", mSelfCalData );
            base.GetObjectData( info, context );
        }
    }
}

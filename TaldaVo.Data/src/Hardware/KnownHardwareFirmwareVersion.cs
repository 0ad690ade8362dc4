/*
 * Serializable record that holds, for one known hardware item, the production firmware version id
 * and date and the current firmware version id and date. All values are set in the constructor and
 * exposed through read-only properties. GetObjectData writes them with a format number, and the
 * protected serialization constructor reads the same keys back, while the base type handles the
 * inherited fields in both directions.
 */
using System;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    [Serializable]
    public class KnownHardwareFirmwareVersion : DatabaseItem
    {
        #region Constants

        /// <summary>
        /// Written under the key KnownHardwareFirmwareVersionVersion by GetObjectData and read back
        /// first by the serialization constructor.
        /// </summary>
        private const int VERSION = 1;

        #endregion

        #region Private Members

        /// <summary>
        /// Dates are held as plain long values and passed through unchanged; nothing in this type
        /// converts or checks them.
        /// </summary>
        private long mProductionFirmwareDate;
        /// <summary>
        /// Ids start at GeneralUtilities.InvalidInt as a field default, though both constructors
        /// assign every field.
        /// </summary>
        private int mKnownHardwareId         = GeneralUtilities.InvalidInt;
        private int mProductionFirmwareVersionId = GeneralUtilities.InvalidInt;
        private int mCurrentFirmwareVersionId = GeneralUtilities.InvalidInt;
        private long mCurrentFirmwareDate;

        #endregion

        #region Construction

        /// <summary>
        /// KnownHardwareFirmwareVersion constructor.
        /// </summary>
        /// <param name="databaseId">The database id of this item.</param>
        public KnownHardwareFirmwareVersion(
            int databaseId, int knownHardwareId, int productionFirmwareVersionId, long productionFirmwareDate, int currentFirmwareVersionId, long currentFirmwareDate )
            : base( databaseId )
        {
            mKnownHardwareId            = knownHardwareId;
            mProductionFirmwareVersionId = productionFirmwareVersionId;
            mProductionFirmwareDate      = productionFirmwareDate;
            mCurrentFirmwareVersionId = currentFirmwareVersionId;
            mCurrentFirmwareDate = currentFirmwareDate;

        }

        /// <summary>
        /// Serialization Constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected KnownHardwareFirmwareVersion( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
            int version = info.GetInt32( "KnownHardwareFirmwareVersionVersion" );

            // Each key read here must match the name used in GetObjectData; a missing key makes
            // SerializationInfo throw SerializationException.
            mKnownHardwareId = info.GetInt32( "KnownHardwareId" );
            mProductionFirmwareVersionId = info.GetInt32( "ProductionFirmwareVersionId" );
            // GetInt64 matches the long written for each date, while the ids use GetInt32 to match
            // their int fields.
            mProductionFirmwareDate      = info.GetInt64( "ProductionFirmwareDate" );

            mCurrentFirmwareVersionId = info.GetInt32( "CurrentFirmwareVersionId" );
            mCurrentFirmwareDate = info.GetInt64( "CurrentFirmwareDate" );
        }
        #endregion

        #region Properties

        public int KnownHardwareId { get { return mKnownHardwareId; } }

        public int ProductionFirmwareVersionId { get { return mProductionFirmwareVersionId; } }

        public long ProductionFirmwareDate { get { return mProductionFirmwareDate; } }

        public int CurrentFirmwareVersionId { get { return mCurrentFirmwareVersionId; } }

        public long CurrentFirmwareDate { get { return mCurrentFirmwareDate; } }

        #endregion

        #region Public Methods

        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            // The type's own fields are written before base.GetObjectData adds the inherited ones,
            // and these key names are what the serialization constructor looks up.
            info.AddValue( "KnownHardwareFirmwareVersionVersion", VERSION );

            info.AddValue( "KnownHardwareId", mKnownHardwareId );
            info.AddValue( "ProductionFirmwareVersionId", mProductionFirmwareVersionId );
            info.AddValue( "ProductionFirmwareDate", mProductionFirmwareDate );

            info.AddValue( "CurrentFirmwareVersionId", mCurrentFirmwareVersionId );
            info.AddValue( "CurrentFirmwareDate", mCurrentFirmwareDate );

            base.GetObjectData( info, context );
        }

        #endregion
    }
}

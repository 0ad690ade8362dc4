/*
 * Answers lookups against the cached rows of usp_GetHardwareVersions. One method maps a hardware
 * version id back to the hardware id it belongs to; the other maps every row for a hardware id
 * into HardwareVersion objects. Both filter the ResultsTable from ObjectAdapterBase with a
 * DataTable.Select expression built from the id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    public class HardwareVersionAdapter : ObjectAdapterBase
    {
        #region Construction

        public HardwareVersionAdapter( string connectionString )
            : base( connectionString )
        {
        }

        #endregion

        #region Protected Properties

        protected override string CommandText
        {
            get { return "usp_GetHardwareVersions"; }
        }

        #endregion

        #region Internal Members

        internal int GetHardwareIdFromVersionId( int versionId )
        {
            // Stays at GeneralUtilities.InvalidInt when no row has the given HardwareVersionId; if
            // several rows match, the HardwareId of the first one is returned.
            int hardwareId = GeneralUtilities.InvalidInt;
            DataTable table = ResultsTable;
            DataRow[] results = table.Select( "HardwareVersionId = " + versionId );
            if ( results != null && results.Length > 0 )
            {
                DataRow row = results[ 0 ];
                // The direct cast needs the column to hold an int; a DBNull value here throws
                // InvalidCastException.
                hardwareId = ( int )row[ "HardwareId" ];
            }
            return hardwareId;
        }

        internal ReadOnlyCollection<HardwareVersion> GetHardwareVersions( int hardwareId )
        {
            DataTable table = ResultsTable;

            List<HardwareVersion> versions = new List<HardwareVersion>();
            HardwareVersionMapper mapper = new HardwareVersionMapper();

            DataRow[] versionRows = table.Select( "HardwareId = " + hardwareId );
            if ( versionRows != null && versionRows.Length > 0 )
            {
                foreach ( DataRow versionRow in versionRows )
                {
                    HardwareVersion version = mapper.Read( versionRow );
                    versions.Add( version );
                }
            }

            // A hardware id with no rows yields an empty collection rather than null.
            return new ReadOnlyCollection<HardwareVersion>( versions );
        }
        #endregion
    }
}

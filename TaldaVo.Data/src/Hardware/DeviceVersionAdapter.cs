/*
 * Turns the cached rows of the usp_GetDeviceVersions query into a Device with its DeviceVersion
 * entries, choosing rows by hardware id. GetDeviceAndVersions also runs a DeviceBoardAdapter and a
 * DeviceProgrammableItemAdapter for the same hardware id and attaches their boards and
 * programmable items to each version. GetDeviceAndVersionNumbers maps only the device and its
 * versions. Both methods filter the ResultsTable inherited through HardwareVersionAdapter, so they
 * work only on rows already in that table.
 */
using System.Collections.Generic;
using System.Data;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    public class DeviceVersionAdapter : HardwareVersionAdapter
    {
        #region Protected Members

        /// <summary>
        /// Kept so the nested board and programmable-item adapters can be built against the same
        /// database as this one.
        /// </summary>
        private readonly string m_connectionString;

        #endregion

        #region Construction

        public DeviceVersionAdapter( string connectionString )
            : base( connectionString )
        {
            m_connectionString = connectionString;
        }

        #endregion

        #region Protected Properties

        protected override string CommandText
        {
            get { return "usp_GetDeviceVersions"; }
        }

        #endregion

        #region Internal Members

        internal Device GetDeviceAndVersions( int hardwareId )
        {
            Device result;
            DataTable table = ResultsTable;

            result = Device.Empty;
            // The filter is built as text, so a hardwareId of 7 gives "HardwareId = 7"; every
            // matching row is read as one version of the same device.
            DataRow[] rows = table.Select( "HardwareId = " + hardwareId );
            if ( rows != null && rows.Length > 0 )
            {
                // The first matching row supplies the device-level columns; the loop below reads
                // every row, this one included, again as a version.
                DataRow row = rows[ 0 ];

                DeviceMapper deviceMapper = new DeviceMapper();
                result = deviceMapper.Read( row );

                DeviceVersionMapper versionMapper = new DeviceVersionMapper();

                // Both nested adapters are executed once, before the loop, and disposed when it
                // ends; each version then looks up only the entries for its own ItemId.
                using ( DeviceBoardAdapter boardAdapter = new DeviceBoardAdapter( m_connectionString, hardwareId ) )
                {
                    boardAdapter.Execute();

                    using ( DeviceProgrammableItemAdapter programmableItemAdapter = new DeviceProgrammableItemAdapter( m_connectionString, hardwareId ) )
                    {
                        programmableItemAdapter.Execute();

                        // With three matching rows the result is one Device carrying three
                        // versions, each holding the boards and programmable items found for its
                        // ItemId.
                        foreach ( DataRow versionRow in rows )
                        {
                            DeviceVersion version = versionMapper.Read( versionRow );

                            IEnumerable<Board> boards = boardAdapter.GetBoardsForDeviceVersion( version.ItemId );
                            version.AddBoards( boards );

                            IEnumerable<ProgrammableItem> programmableItems = programmableItemAdapter.GetProgrammableItemsForDeviceVersion( version.ItemId );
                            version.AddProgrammableItems( programmableItems );

                            result.AddVersion( version );
                        }
                    }
                }
            }

            // When no row matches, the value taken from Device.Empty is returned untouched.
            return result;
        }
        
        
        /// <summary>
        /// Same row mapping as GetDeviceAndVersions but without the board and programmable-item
        /// queries, so no boards or items are added to the versions here.
        /// </summary>
        internal Device GetDeviceAndVersionNumbers( int hardwareId )
        {
            Device result;
            DataTable table = ResultsTable;

            result = Device.Empty;
            DataRow[] rows = table.Select( "HardwareId = " + hardwareId );
            if ( rows != null && rows.Length > 0 )
            {
                DataRow row = rows[0];

                DeviceMapper deviceMapper = new DeviceMapper();
                result = deviceMapper.Read( row );

                DeviceVersionMapper versionMapper = new DeviceVersionMapper();
                foreach (DataRow versionRow in rows)
                {
                    DeviceVersion version = versionMapper.Read( versionRow );
                    result.AddVersion( version );
                }

            }

            return result;
        }
        
        #endregion
    }
}

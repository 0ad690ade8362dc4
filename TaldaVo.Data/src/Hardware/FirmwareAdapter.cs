using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    ///     Encapsulates behavior for retrieving Firmware objects from the database.
    /// </summary>
    public class FirmwareAdapter : ObjectAdapterBase
    {
        /// <summary>
        /// Kept so the nested adapters created while loading versions and PIC programmer data
        /// connect to the same database.
        /// </summary>
        private readonly string m_connectionString;

        /// <summary>
        ///     Creates and initializes a new instance of the FirmwareAdapter class.
        /// </summary>
        /// <param name="connectionString">The connection string identifying the database.</param>
        public FirmwareAdapter( string connectionString ) : base( connectionString )
        {
            m_connectionString = connectionString;
        }

        #region Properties

        /// <summary>
        ///     Gets the name of the command to be performed in the database.
        /// </summary>
        /// <value>The name of the command to be performed in the database.</value>
        protected override string CommandText
        {
            get { return "usp_GetFirmwareVersions"; }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Retrieves a collection of ids for all firmware.
        /// </summary>
        /// <returns>
        ///     A collection of id for all of the firmware in the database.
        /// </returns>
        internal ReadOnlyCollection<int> GetFirmwareIds()
        {
            // Returns distinct ids in first-seen row order. Rows with a null FirmwareId are
            // skipped because they map to InvalidInt.
            DataRow[] rows;

            var handledRows = new List< DataRow >();
            var retVal = new List< int >();

            rows = ResultsTable.Select();

            foreach( DataRow row in rows )
            {
                int firmwareId = row[ "FirmwareId" ] == DBNull.Value
                                     ? GeneralUtilities.InvalidInt
                                     : ( int ) row[ "FirmwareId" ];

                // The Contains check makes this quadratic in the number of distinct ids. It keeps
                // a firmware that appears on several version rows from being listed more than
                // once.
                if( firmwareId != GeneralUtilities.InvalidInt && !retVal.Contains( firmwareId ) )
                {
                    retVal.Add( firmwareId );
                    handledRows.Add( row );
                }
            }

            return new ReadOnlyCollection< int >( retVal );
        }

        /// <summary>
        ///     Retrieves a Firmware object at the given id, without versions.
        /// </summary>
        /// <param name="firmwareId">The id of the Firmware object to be retrieved.</param>
        /// <returns>
        ///     The Firmware at the specified id.
        /// </returns>
        internal Firmware GetFirmware( int firmwareId )
        {
            Firmware firmware = Firmware.Empty;
            // Select filters the already loaded results; it issues no new database query.
            // Concatenating an int cannot inject text into the filter expression.
            DataRow[] rows = ResultsTable.Select( "FirmwareId = " + firmwareId );

            // When no row matches, the caller gets Firmware.Empty rather than null.
            if( rows != null && rows.Length > 0 )
            {
                // Several rows can share a FirmwareId, one per version. The firmware-level columns
                // are taken from the first row only.
                DataRow row = rows[ 0 ];

                firmware = GetFirmware( row );
            }

            return firmware;
        }

        /// <summary>
        ///     Retrieves a Firmware object at the given id, with versions.
        /// </summary>
        /// <param name="firmwareId">The id of the Firmware object to be retrieved.</param>
        /// <returns>
        ///     The Firmware at the specified id.
        /// </returns>
        internal Firmware GetFirmwareAndVersions( int firmwareId )
        {
            Firmware firmware = Firmware.Empty;
            // Execute must already have filled ResultsTable, or there are no rows to select.
            DataRow[] rows = ResultsTable.Select( "FirmwareId = " + firmwareId );

            if( rows != null && rows.Length > 0 )
            {
                DataRow row = rows[ 0 ];

                firmware = GetFirmware( row );

                FirmwareFileType firmwareType = firmware.FirmwareFileType;
                // DSP firmware loads its versions through separate stored-procedure calls. Every
                // other type builds one version from each matching row in this table.
                switch( firmwareType )
                {
                    case FirmwareFileType.LocatorDspCode:
                        AddDspVersions( firmware );
                        break;
                    default:
                        AddVersions( firmware, rows );
                        break;
                }
            }

            return firmware;
        }

        /// <summary>
        /// Runs one query for the DSP versions, then one more query for each version to attach its
        /// PIC program files. N versions cost N + 1 round trips.
        /// </summary>
        private void AddDspVersions( Firmware firmware )
        {
            using( var dspVersions = new LocatorDspFirmwareVersionAdapter( m_connectionString, firmware.ItemId ) )
            {
                dspVersions.Execute();
                dspVersions.LoadDspCodeVersionData( firmware );
            }

            ReadOnlyCollection< FirmwareVersion > firmwareVersions = firmware.Versions;

            foreach( FirmwareVersion fv in firmwareVersions )
            {
                using( var versions = new LocatorDspPicProgramFilesAdapter( m_connectionString, fv.ItemId ) )
                {
                    versions.Execute();
                    // The cast holds only if LoadDspCodeVersionData added
                    // LocatorDspFirmwareVersion instances. Any other version type would throw an
                    // InvalidCastException here.
                    versions.AddPicCodeVersions( ( LocatorDspFirmwareVersion ) fv );
                }
            }
        }

        private static void AddVersions( Firmware firmware, IEnumerable< DataRow > rows )
        {
            var mapper = new FirmwareVersionMapper();

            foreach( DataRow row in rows )
            {
                FirmwareVersion fv = mapper.Read( row );
                firmware.AddVersion( fv );
            }
        }

        /// <summary>
        /// For PIC programmer firmware, the mapped object is replaced by a subtype that carries the
        /// programmer type. This costs one extra query.
        /// </summary>
        private Firmware GetFirmware( DataRow row )
        {
            Firmware firmware;
            var mapper = new FirmwareMapper();
            firmware = mapper.Read( row );
            FirmwareFileType firmwareType = firmware.FirmwareFileType;
            switch( firmwareType )
            {
                case FirmwareFileType.LocatorPicProgrammerCode:
                    using( var picAdpater = new LocatorPicProgrammerFirmwareAdapter( m_connectionString, firmware.ItemId ) )
                    {
                        picAdpater.Execute();
                        PicProgrammerType programmerType = picAdpater.GetProgrammerType();
                        // Only the id, name and description are copied into the new object. Any
                        // other state that FirmwareMapper set on the original is dropped.
                        var fw = new LocatorPicProgrammerFirmware( firmware.ItemId, firmware.Name,
                            firmware.Description ) { ProgrammerType = programmerType };

                        firmware = fw;
                    }
                    break;
            }

            return firmware;
        }

        #endregion
    }
}

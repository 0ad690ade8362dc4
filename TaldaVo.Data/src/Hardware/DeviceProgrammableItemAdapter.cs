using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;

using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    ///     Encapsulates behavior to retrieve programmable items that are associated with a device from a data source.
    /// </summary>
    public class DeviceProgrammableItemAdapter : ObjectAdapterBase
    {
        /// <summary>
        /// Sent as the DeviceId parameter, so ResultsTable holds the items for this one device.
        /// </summary>
        private readonly int m_deviceId;

        /// <summary>
        ///     Creates and initializes an instance of the DeviceProgrammableItemAdapter.
        /// </summary>
        /// <param name="connectionString">The connection string identifying the database.</param>
        /// <param name="deviceId">The device ID to use to limit the programmable items retrieved.</param>
        public DeviceProgrammableItemAdapter( string connectionString, int deviceId ) : base( connectionString )
        {
            m_deviceId = deviceId;
        }

        /// <summary>
        ///     Gets the name of the command to be performed in the database.
        /// </summary>
        /// <value>The name of the command to be performed in the database.</value>
        protected override string CommandText
        {
            get { return "usp_GetDeviceProgrammableItems"; }
        }

        /// <summary>
        ///     Constructs the CommandParameter object to be used with the data command.
        /// </summary>
        /// <param name="command">The data command the CommandParameters will be used with.</param>
        /// <returns>A CommandParameter object with the parameter information required.</returns>
        protected override Collection< IDataParameter > GetParameters( IDbCommand command )
        {
            // The parameter name carries no prefix. It must match whatever the provider expects
            // for the procedure's parameter.
            var parameters = new Collection< IDataParameter >();

            IDataParameter param = command.CreateParameter();
            param.ParameterName = "DeviceId";
            param.Value = m_deviceId;

            parameters.Add( param );

            return parameters;
        }

        #region Methods

        /// <summary>
        ///     Retrieves a collection of programmable items for a particular deviceversion id.
        /// </summary>
        /// <param name="deviceVersionId">The device version id to use to retrieve the programmable items.</param>
        /// <returns>
        ///     A collection of programmable items.
        /// </returns>
        public ReadOnlyCollection< ProgrammableItem > GetProgrammableItemsForDeviceVersion( int deviceVersionId )
        {
            var retVal = new Collection< ProgrammableItem >();
            DataTable results = ResultsTable;

            var programMapper = new ProgrammableItemMapper();

            // Filters the device's loaded items down to one device version. When none match, the
            // result is empty.
            DataRow[] programRows = results.Select( "DeviceVersionId = " + deviceVersionId );

            if( programRows != null && programRows.Length > 0 )
            {
                foreach( DataRow programRow in programRows )
                {
                    ProgrammableItem item = programMapper.Read( programRow );
                    // Each row supplies both the programmable item and its firmware. The result
                    // set therefore has to carry the firmware columns as well.
                    var firmwareMapper = new FirmwareMapper();
                    Firmware firmware = firmwareMapper.Read( programRow );
                    item.SetFirmware( firmware );
                    retVal.Add( item );
                }
            }

            return new ReadOnlyCollection< ProgrammableItem >( retVal );
        }

        #endregion
    }
}

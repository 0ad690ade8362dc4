using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;

using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    ///     Encapsulates behavior for retrieving hardware types.
    /// </summary>
    public class HardwareTypeAdapter : ObjectAdapterBase
    {
        /// <summary>
        ///     Creates and initializes a new instance of the <see cref="HardwareTypeAdapter" /> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public HardwareTypeAdapter( string connectionString )
            : base( connectionString )
        {
        }

        /// <summary>
        ///     Gets the stored procedure to be executed.
        /// </summary>
        /// <value>
        ///     <see cref="HardwareTypeAdapter" />s are expected to return all available hardware types.
        /// </value>
        protected override string CommandText
        {
            get { return "usp_GetHardwareTypes"; }
        }

        #region Methods

        /// <summary>
        ///     Retrieves a collection of hardware types.
        /// </summary>
        /// <returns>
        ///     A collection of HardwareType which represents all of the available HardwareTypes identified in the data source.
        /// </returns>
        internal ReadOnlyCollection< HardwareType > GetHardwareTypes()
        {
            // One HardwareType is produced per row, in table order. An empty result gives an empty
            // collection, never null.
            var retVal = new List< HardwareType >();

            HardwareTypeMapper mapper;
            // Select with no filter returns all rows of the result already loaded by Execute.
            DataRow[] rows = ResultsTable.Select();

            // A single mapper instance is reused across all rows.
            mapper = new HardwareTypeMapper();

            foreach( DataRow row in rows )
            {
                HardwareType type = mapper.Read( row );
                retVal.Add( type );
            }

            return new ReadOnlyCollection< HardwareType >( retVal );
        }

        #endregion
    }
}

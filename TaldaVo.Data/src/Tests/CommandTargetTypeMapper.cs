using System.Data;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    ///     Defines the behavior to create a CommandTargetType object.
    /// </summary>
    public class CommandTargetTypeMapper : ItemTypeMapper< CommandTargetType >
    {
        /// <summary>
        ///     Gets the name which contains the id value.
        /// </summary>
        /// <returns>
        ///     Returns "CommandTargetTypeId".
        /// </returns>
        /// <remarks>
        ///     This is the column name from the source.
        /// </remarks>
        protected override string IdColumnName
        {
            // These column names must match the stored-procedure result exactly. ItemTypeMapper
            // reads the id, name and description through them.
            get { return "CommandTargetTypeId"; }
        }

        /// <summary>
        ///     Gets the name which contains the description value.
        /// </summary>
        /// <returns>
        ///     Returns "CommandTargetTypeDescription".
        /// </returns>
        /// <remarks>
        ///     This is the column name from the source.
        /// </remarks>
        protected override string DescriptionColumnName
        {
            get { return "CommandTargetTypeDescription"; }
        }

        /// <summary>
        ///     Gets the name which contains the name value.
        /// </summary>
        /// <returns>
        ///     Returns CommandTargetTypeName.
        /// </returns>
        /// <remarks>
        ///     This is the column name from the source.
        /// </remarks>
        protected override string NameColumnName
        {
            get { return "CommandTargetTypeName"; }
        }

        /// <summary>
        ///     Gets the display name for the class that is being mapped.
        /// </summary>
        /// <value>The display name of the class being mapped.</value>
        protected override string MappedClassName
        {
            // Used as the display name when a mapping error is reported for this type.
            get { return "CommandTargetType"; }
        }

        #region Methods

        /// <summary>
        ///     Constructs an instance of the CommandTargetType object using information from a DataRow.
        /// </summary>
        /// <param name="row">
        ///     The DataRow object containing information used to construct the CommandTargetType object.
        /// </param>
        /// <returns>
        ///     A CommandTargetType object instance that was constructed using information contained in the DataRow object.
        /// </returns>
        public override CommandTargetType Read( DataRow row )
        {
            // All three columns are read by the shared MapItemData. This Read adds only the
            // wrapping in CommandTargetType.
            return new CommandTargetType( MapItemData( row ) );
        }

        #endregion
    }
}

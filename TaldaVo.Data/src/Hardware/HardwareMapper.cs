using System.Data;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    ///     Defines the behavior to create a Hardware object.
    /// </summary>
    public class HardwareMapper : ItemTypeMapper< Hardware >
    {
        /// <summary>
        ///     Gets the name which contains the id value.
        /// </summary>
        /// <returns>
        ///     Returns "HardwareId".
        /// </returns>
        /// <remarks>
        ///     This is the column name from the source.
        /// </remarks>
        protected override string IdColumnName
        {
            // Must match the result column name exactly; otherwise the shared item mapping cannot
            // find the id.
            get { return "HardwareId"; }
        }

        /// <summary>
        ///     Gets the name which contains the description value.
        /// </summary>
        /// <returns>
        ///     Returns "HardwareDescription".
        /// </returns>
        /// <remarks>
        ///     This is the column name from the source.
        /// </remarks>
        protected override string DescriptionColumnName
        {
            get { return "HardwareDescription"; }
        }

        /// <summary>
        ///     Gets the name which contains the name value.
        /// </summary>
        /// <returns>
        ///     Returns "HardwareName".
        /// </returns>
        /// <remarks>
        ///     This is the column name from the source.
        /// </remarks>
        protected override string NameColumnName
        {
            get { return "HardwareName"; }
        }

        /// <summary>
        ///     Gets the display name for the class that will be mapped.
        /// </summary>
        /// <value>The display name for the class that will be mapped.</value>
        protected override string MappedClassName
        {
            // Used as the class name when the base mapper reports a mapping failure.
            get { return "Hardware"; }
        }

        #region Methods

        /// <summary>
        ///     Constructs an instance of the Hardware object using information from a DataRow.
        /// </summary>
        /// <param name="row">
        ///     The DataRow object containing information used to construct the Hardware object.
        /// </param>
        /// <returns>
        ///     A Hardware object instance that was constructed using information contained in the DataRow object.
        /// </returns>
        public override Hardware Read( DataRow row )
        {
            // The id, name and description come from the columns named above, through MapItemData.
            return new Hardware( MapItemData( row ) );
        }

        #endregion
    }
}

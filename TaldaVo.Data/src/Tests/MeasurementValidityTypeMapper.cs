using System.Data;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    ///     Defines behavior to create a MeasurementValidityType object.
    /// </summary>
    public class MeasurementValidityTypeMapper : ItemTypeMapper< MeasurementValidityType >
    {
        /// <summary>
        ///     Gets the name which contains the id value.
        /// </summary>
        /// <returns>
        ///     Returns "ValidityTypeId".
        /// </returns>
        /// <remarks>
        ///     This is the column name from the dource.
        /// </remarks>
        protected override string IdColumnName
        {
            // Must match the result column exactly; the shared MapItemData reads the id through
            // this name.
            get { return "ValidityTypeId"; }
        }

        /// <summary>
        ///     Gets the name which contains the description value.
        /// </summary>
        /// <returns>
        ///     Returns "ValidityTypeDescription".
        /// </returns>
        /// <remarks>
        ///     This is the column name from the source.
        /// </remarks>
        protected override string DescriptionColumnName
        {
            get { return "ValidityTypeDescription"; }
        }

        /// <summary>
        ///     Gets the name which contains the name value.
        /// </summary>
        /// <returns>
        ///     Returns "ValidityTypeName".
        /// </returns>
        /// <remarks>
        ///     This is the column name from the source.
        /// </remarks>
        protected override string NameColumnName
        {
            get { return "ValidityTypeName"; }
        }

        /// <summary>
        ///     Gets the display name for the class that is being mapped.
        /// </summary>
        /// <value>The display name of the class being mapped.</value>
        protected override string MappedClassName
        {
            // Used as the class name in mapping errors raised by the base mapper.
            get { return "MeasurementValidityType"; }
        }

        #region Methods

        /// <summary>
        ///     Constructs an instance of the MeasurementValidityType object using information from a DataRow.
        /// </summary>
        /// <param name="row">
        ///     The DataRow object containing information used to construct the MeasurementValidityType object.
        /// </param>
        /// <returns>
        ///     A MeasurementValidityType object instance that was constructed using information contained in the DataRow object.
        /// </returns>
        public override MeasurementValidityType Read( DataRow row )
        {
            // All fields come from MapItemData. A missing or misnamed column fails there, not
            // here.
            return new MeasurementValidityType( MapItemData( row ) );
        }

        #endregion
    }
}

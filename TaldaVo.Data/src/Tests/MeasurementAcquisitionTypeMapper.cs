using System.Data;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    ///     Defines the behavior to create a MeasurementAcquisitionType object.
    /// </summary>
    public class MeasurementAcquisitionTypeMapper : ItemTypeMapper< MeasurementAcquisitionType >
    {
        /// <summary>
        ///     Gets the name which contains the id value.
        /// </summary>
        /// <returns>
        ///     Returns "AcquisitionTypeId".
        /// </returns>
        /// <remarks>
        ///     This is the column name from the source.
        /// </remarks>
        protected override string IdColumnName
        {
            // This and the two names below must match the stored-procedure columns. MapItemData
            // reads all three through them.
            get { return "AcquisitionTypeId"; }
        }

        /// <summary>
        ///     Gets the name which contains the description value.
        /// </summary>
        /// <returns>
        ///     Returns "AcquisitionTypeDescription".
        /// </returns>
        /// <remarks>
        ///     This is the column name from the source.
        /// </remarks>
        protected override string DescriptionColumnName
        {
            get { return "AcquisitionTypeDescription"; }
        }

        /// <summary>
        ///     Gets the name which contains the name value.
        /// </summary>
        /// <returns>
        ///     Returns "AcquisitionTypeName".
        /// </returns>
        /// <remarks>
        ///     This is the column name from the source.
        /// </remarks>
        protected override string NameColumnName
        {
            get { return "AcquisitionTypeName"; }
        }

        /// <summary>
        ///     Gets the display name for the class that is being mapped.
        /// </summary>
        /// <value>The display name of the class being mapped.</value>
        protected override string MappedClassName
        {
            // Used as the class name in mapping errors raised by the base mapper.
            get { return "MeasurementAcquisitionType"; }
        }

        #region Methods

        /// <summary>
        ///     Constructs an instance of the MeasurementAcquisitionType object using information from a DataRow.
        /// </summary>
        /// <param name="row">
        ///     The DataRow object containing information used to construct the MeasurementAcquisitionType object.
        /// </param>
        /// <returns>
        ///     A MeasurementAcquisitionType object instance that was constructed using information contained in the DataRow object.
        /// </returns>
        public override MeasurementAcquisitionType Read( DataRow row )
        {
            // Wraps the shared id, name and description data; this type has no extra columns.
            return new MeasurementAcquisitionType( MapItemData( row ) );
        }

        #endregion
    }
}

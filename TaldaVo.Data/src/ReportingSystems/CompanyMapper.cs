using System.Data;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.ReportingSystems
{
    /// <summary>
    ///     Encapsulates the behavior to read a Company object from a data source.
    /// </summary>
    public class CompanyMapper : ItemTypeMapper< Company >
    {
        /// <summary>
        ///     Gets the name which contains the id value.
        /// </summary>
        /// <returns>
        ///     Returns "CompanyId".
        /// </returns>
        /// <remarks>
        ///     This is the column name from the source.
        /// </remarks>
        protected override string IdColumnName
        {
            // These column names must match the company result set that the base item mapper
            // reads.
            get { return "CompanyId"; }
        }

        /// <summary>
        ///     Gets the name which contains the description value.
        /// </summary>
        /// <returns>
        ///     Returns "CompanyDescription".
        /// </returns>
        /// <remarks>
        ///     This is the column name from the source.
        /// </remarks>
        protected override string DescriptionColumnName
        {
            get { return "CompanyDescription"; }
        }

        /// <summary>
        ///     Gets the name which contains the name value.
        /// </summary>
        /// <returns>
        ///     Returns "CompanyName".
        /// </returns>
        /// <remarks>
        ///     This is the column name from the source.
        /// </remarks>
        protected override string NameColumnName
        {
            get { return "CompanyName"; }
        }

        /// <summary>
        ///     Gets the display name for the class that is being mapped.
        /// </summary>
        /// <value>The display name of the class being mapped.</value>
        protected override string MappedClassName
        {
            // Used as the display name in mapping errors.
            get { return "Company"; }
        }

        #region Methods

        /// <summary>
        ///     Constructs an instance of the Company object using information from a DataRow.
        /// </summary>
        /// <param name="row">
        ///     The DataRow object containing information used to construct the Company object.
        /// </param>
        /// <returns>
        ///     A Company object instance that was constructed using information contained in the DataRow object.
        /// </returns>
        public override Company Read( DataRow row )
        {
            // The company is built only from the generic item data. Any other column in the row is
            // ignored.
            return new Company( MapItemData( row ) );
        }

        #endregion
    }
}

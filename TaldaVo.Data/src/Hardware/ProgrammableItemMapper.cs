using System.Data;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    #region Public Classes

    /// <summary>
    /// Maps rows to ProgrammableItem by pointing the shared item-type mapping at this table's
    /// column names.
    /// </summary>
    public class ProgrammableItemMapper : ItemTypeMapper<ProgrammableItem>
    {
        #region Construction

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ProgrammableItemMapper()
        {
        }


        #endregion

        #region Protected Properties

        /// <summary>
        /// The name of the column in the database holding the database id.
        /// </summary>
        protected override string IdColumnName { get { return "ProgrammableItemId"; } }

        /// <summary>
        /// The name of the column in the database holding the database description.
        /// </summary>
        protected override string DescriptionColumnName { get { return "ProgrammableItemDescription"; } }

        /// <summary>
        /// The name of the column in the database holding the database name.
        /// </summary>
        protected override string NameColumnName { get { return "ProgrammableItemName"; } }

        /// <summary>
        /// The name of the object being mapped by this mapper, useful primarily for logging.
        /// </summary>
        protected override string MappedClassName { get { return "ProgrammableItem"; } }

        #endregion

        #region Public Functions

        /// <summary>
        /// Reads a programmable item from the database.
        /// </summary>
        /// <param name="row">The row of data from which to read.</param>
        /// <returns>The <seealso cref="ProgrammableItem"/> containing the data.</returns>
        public override ProgrammableItem Read( DataRow row )
        {
            // MapItemData reads the id, name and description columns named above into the shared
            // item data.
            return new ProgrammableItem( MapItemData( row ) );
        }

        #endregion
    }

    #endregion
}

using TaldaVo.Data.Base;



namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// An abstract class to inherit from for DatabaseItem types that map into a database row.
    /// </summary>
    /// <typeparam name="T">The type of item that this mapper maps into.</typeparam>
    public abstract class HardwareMapper<T> : ItemTypeMapper<T> where T : ItemType
    {
        /// <summary>
        /// Gets the ID column name used to map the read row into a database object.
        /// </summary>
        protected override string IdColumnName
        {
            // Every mapper that derives from this class reads the same Hardware* columns, so a row
            // can only hold one item mapped through this base.
            get { return "HardwareId"; }
        }

        /// <summary>
        /// Gets the description column name used to map the read row into a database object.
        /// </summary>
        protected override string DescriptionColumnName
        {
            get { return "HardwareDescription"; }
        }

        /// <summary>
        /// Gets the name column name used to map the read row into a database object.
        /// </summary>
        protected override string NameColumnName
        {
            get { return "HardwareName"; }
        }

        /// <summary>
        /// Gets the name of the type of item that this mapper maps into.
        /// </summary>
        protected override string MappedClassName
        {
            get { return "Hardware"; }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.Base
{
    /// <summary>
    /// Base class for all database mappers.  A database mapper is responsible for reading a data row from a database and converting
    /// it into a <typeparamref name="T">predefined class.</typeparamref>
    /// </summary>
    /// <typeparam name="T">The type of the object to be mapped to.  The type is constrained to derive from <see cref="DatabaseItem"/></typeparam>
    /// <remarks>
    /// Derived classes must provide the <see cref="string"/> names of the data columns and the class name of the class to be mapped as
    /// properties.  This is a base for more specific mapper strategies.
    /// </remarks>
    public abstract class ObjectMapperBase<T>
        : LoggingClassBase
        where T : DatabaseItem
    {
        /// <summary>
        /// Maps a <see cref="DataRow">data row</see> into a <see cref="T">specific object.</see>
        /// </summary>
        /// <param name="row"><see cref="DataRow">DataRow</see> from a database table.</param>
        /// <returns>The object created from the data row.</returns>
        public abstract T Read(DataRow row);

        /// <summary>
        /// Instance constructor.
        /// </summary>
        protected ObjectMapperBase()
            :
            base(LoggingLibrary.Data, "ObjectMapperBase")
        { }

        /// <summary>
        /// Reads all of the given <paramref name="rows">data rows</paramref> and converts them to 
        /// a <see cref="List{T}">strongly typed list.</see>
        /// </summary>
        /// <param name="rows">An array of data rows.</param>
        /// <returns>A list of <typeparamref name="T">objects that were converted from the array of <see cref="DataRow"/>.</typeparamref></returns>
        public ReadOnlyCollection<T> ReadAll(DataRow[] rows)
        {
            Collection<T> returnList = new Collection<T>();

            // A null array throws; an empty array yields an empty collection.
            foreach (DataRow row in rows)
            {
                returnList.Add(Read(row));
            }
            // The wrapper stops callers from changing the mapped list.
            return new ReadOnlyCollection<T>(returnList);
        }
    }

    /// <summary>
    /// A class representing a mapping strategy for the general case of
    /// a database table than the <see cref="DatabaseItem"/> maps to.
    /// </summary>
    /// <typeparam name="T">The type that has a mapping defined.</typeparam>
    public abstract class ItemTypeMapper<T>
        : ObjectMapperBase<T>
        where T : ItemType
    {
        /// <summary>
        /// Always returns a plain ItemType; derived mappers wrap it, as ExpectedResultMapper does
        /// by copying it into an ExpectedResult.
        /// </summary>
        protected ItemType MapItemData(DataRow row)
        {
            ItemType item;

            //wrap the conversion and assignment in a try-catch to handle
            //data problems or unknown column name scenarios.
            try
            {
                // DBNull becomes InvalidInt or InvalidString; a column of the wrong type still
                // throws InvalidCastException, which this block does not catch.
                int id = (DBNull.Value == row[IdColumnName]) ? GeneralUtilities.InvalidInt : (int)row[IdColumnName];
                string name = (DBNull.Value == row[NameColumnName]) ? GeneralUtilities.InvalidString : (string)row[NameColumnName];
                string description = (DBNull.Value == row[DescriptionColumnName]) ? GeneralUtilities.InvalidString : (string)row[DescriptionColumnName];

                item = new ItemType(id, name, description);
                return item;
            }
            catch (DataException ex)
            {
                // log the exception
                DatabaseMappingException exception = DataUtilities.CreateMappingException(MappedClassName, MappedClassName + "Mapper", ex);

                // The raw message is logged for developers, while users see the shared mapping
                // error text.
                CreateLogEntry(ErrorSeverity.Exception, "MapItemData", ex.Message, Resources.MappingError);

                //toss it up the pile.
                throw exception;
            }
        }

        /// <summary>
        /// Gets the name of the database column or <see cref="string"/> label that contains the item's Description.
        /// </summary>
        protected abstract string DescriptionColumnName { get; }

        /// <summary>
        /// Gets the name of the database column or <see cref="string"/> label that contains the item's Id.
        /// </summary>
        protected abstract string IdColumnName { get; }

        /// <summary>
        /// Gets the name of the database column or <see cref="string"/> label that contains the item's Name.
        /// </summary>
        protected abstract string NameColumnName { get; }

        /// <summary>
        /// Gets the name of the class being mapped to.
        /// </summary>
        protected abstract string MappedClassName { get; }
    }
}

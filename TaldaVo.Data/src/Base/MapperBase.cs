using System.Collections.ObjectModel;
using System.Data;

using TaldaVo.Common;

namespace TaldaVo.Data.Base
{
    /// <summary>
    /// Abstract base class for all DataObject mappers.
    /// </summary>
    /// <typeparam name="T">The class of object mapped by this class.</typeparam>
    public abstract class MapperBase<T> : ClassLogger where T : DatabaseItem
    {
        #region Abstract Methods

        /// <summary>
        /// Reads the data from the passed in <paramref name="record"/> and returns the object based on that data.
        /// </summary>
        /// <param name="record">The record from which to read.</param>
        /// <returns>The <typeparamref name="T"/> populated by the data in the <paramref name="record"/>.</returns>
        protected abstract T Read( IDataRecord record );

        #endregion

        #region Construction

        protected MapperBase( string className )
            : base( LoggingLibrary.Data, className )
        {
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Reads data from a passed in data reader until EOF, creating <typeparamref name="T"/> 
        /// objects that get returned in a read only collection.
        /// </summary>
        /// <param name="reader">The reader from which to read data.</param>
        /// <returns>The read only collection of items in the data set.</returns>
        public ReadOnlyCollection<T> ReadAll( IDataReader reader )
        {
            Collection<T> items = new Collection<T>();
            // Reads forward until the reader reports no more rows; an empty result yields an empty
            // collection.
            while ( reader.Read() )
            {
                // The open reader itself is passed as the current record, so Read must take its
                // values before the next Read call moves it on.
                T item = Read( reader );
                items.Add( item );
            }

            return new ReadOnlyCollection<T>( items );
        }

        #endregion
    }
}

using System;
using System.Collections.ObjectModel;
using System.Data;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.ReportingSystems
{
    /// <summary>
    /// Represents a class capable of constructing an address from a data source.
    /// <remarks>
    /// Verison 2 - Changed some of the column names to reflect a unified standard.
    /// Verison 1
    /// </remarks>
    /// </summary>
    public class AddressMapper : LoggingClassBase
    {
        /// <summary>
        /// Constructs a new a <see cref="AddressMapper"/> class.
        /// </summary>
        public AddressMapper()
            : base(LoggingLibrary.TaldaVoData, "AddressMapper")
        { }

        #region Public Methods
        /// <summary>
        /// Reads the the specified <see cref="DataRow"/> into a <see cref="Address"/> object.
        /// </summary>
        /// <param name="row">The <see cref="DataRow"/> to read the data from.</param>
        /// <returns>An <see cref="Address"/> object.</returns>
        /// <exception cref="DatabaseMappingException">Thrown when there is a problem with the data as it
        /// relates to the expected object.</exception>
        public Address Read(DataRow row)
        {
            String state, country, city, streetA1, streetA2;
            Address address;
            try
            {
                // A DBNull column becomes GeneralUtilities.InvalidString instead of null. Each
                // column must exist and hold a string, or the cast fails.
                state = row["State"] == DBNull.Value ? GeneralUtilities.InvalidString : (String)row["State"];
                country = row["Country"] == DBNull.Value ? GeneralUtilities.InvalidString : (String)row["Country"];
                city = row["City"] == DBNull.Value ? GeneralUtilities.InvalidString : (String)row["City"];
                streetA1 = row["StreetAddress1"] == DBNull.Value ? GeneralUtilities.InvalidString : (String)row["StreetAddress1"];
                streetA2 = row["StreetAddress2"] == DBNull.Value ? GeneralUtilities.InvalidString : (String)row["StreetAddress2"];
                address = new Address(streetA1, streetA2, city, state, country);
                return address;
            }
            catch (DataException ex)
            {
                DatabaseMappingException e;
                e = DataUtilities.CreateMappingException("Address", "AddressMapper", ex);
                CreateLogEntry(ErrorSeverity.Development, "Read", ex.Message, Resources.MappingError);
                throw e;
            }
        }

        /// <summary>
        /// Reads the the specified <see cref="DataRow"/> array into a an array of <see cref="Address"/> objects.
        /// </summary>
        /// <param name="rows">The <see cref="DataRow"/> array to read the data from.</param>
        /// <returns>An <see cref="Address"/> array.</returns>
        /// <exception cref="DatabaseMappingException">Thrown when there is a problem with the data as it
        /// relates to the expected object.</exception>
        public ReadOnlyCollection<Address> ReadAll(DataRow[] rows)
        {
            Collection<Address> list = new Collection<Address>();
            // The first bad row stops the whole read. No partial collection is returned.
            foreach (DataRow row in rows)
            {
                list.Add(Read(row));
            }
            return new ReadOnlyCollection<Address>(list);
        }
        #endregion // Public Methods
    }
}

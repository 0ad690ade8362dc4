using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.Database.Adapters
{
    public class AddressesAdapter : AdapterBase
    {
        /// <summary>
        /// The command type we are going to use is text-based
        /// </summary>
        protected override CommandType CommandType => CommandType.Text;

        /// <summary>
        /// The query essentially determines what values we are returned
        /// </summary>
        protected override string CommandText => mQueryString;

        #region Class/Objects/Enums

        /// <summary>
        /// The query we are using for selecting
        /// </summary>
        private readonly string mQueryString = "";

        #endregion

        /// <summary>
        /// Query to retrieve segments/job destination location IDs
        /// </summary>
        private readonly string mGetLocationString = "";

        /// <summary>
        /// Query to retrieve Contact Addresses IDs
        /// </summary>
        private readonly string mGetContactAddressString = "";

        #region Constructors

        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="type">Type of database connector to request</param>
        /// <param name="connectionString">Connection string for the database</param>
        /// <param name="itemId">The id of the object to select</param>
        /// <param name="fromContact">True to search by ContactId</param>
        public AddressesAdapter(DatabaseType type, string connectionString, long itemId, bool fromContact) :
            base(type, connectionString)
        {
            // itemId is a long, so the interpolated text contains only digits and an optional
            // minus sign.
            mQueryString = fromContact ? $"SELECT * FROM Addresses WHERE ContactId = {itemId};" : $"SELECT * FROM Addresses WHERE Id = {itemId};";
        }
            
        /// <summary>
        /// Initializing constructor for a pre-existing connection (most likely a transaction)
        /// </summary>
        /// <param name="type">Type of database connector to request</param>
        /// <param name="connectionString">Connection string for the database</param>
        /// <param name="itemId">The id of the object to select</param>
        /// <param name="connection">A pre-existing connection to the database</param>
        /// <param name="fromContact">True to search by ContactId</param>
        public AddressesAdapter(DatabaseType type, string connectionString, long itemId, bool fromContact, DbConnection connection) : 
            base(type, connectionString, connection)
        {
            mQueryString = fromContact ? $"SELECT * FROM Addresses WHERE ContactId = {itemId};" : $"SELECT * FROM Addresses WHERE Id = {itemId};";
        }

        /// <summary>
        /// Initializing constructor to select all fields from the Addresses table
        /// </summary>
        /// <param name="type">Type of database connector to request</param>
        /// <param name="connectionString">Connection string for the database</param>
        public AddressesAdapter(DatabaseType type, string connectionString) : base (type, connectionString)
        {
             mQueryString = "SELECT * FROM Addresses;";
        }
            
        /// <summary>
        /// Initializing constructor to select all fields from the Addresses table
        /// </summary>
        /// <param name="type">Type of database connector to request</param>
        /// <param name="connectionString">Connection string for the database</param>
        /// <param name="connection">A pre-existing connection to the database</param>
        public AddressesAdapter(DatabaseType type, string connectionString, DbConnection connection) : base(type, connectionString, connection)
        {
            // This constructor leaves both lookup strings empty. The GetUnloaded methods need the
            // constructor that takes fromSegments.
            CreateCommands();
        }
        /// <summary>
        /// Creates a selection adapter using uptake sql querying
        /// </summary>
        /// <param name="type">Type of database connector to request</param>
        /// <param name="connectionString">Connection string for the database</param>
        /// <param name="connection">A pre-existing connection to the database</param>
        /// <param name="fromSegments">Determines if the search is for Job Destination Location or for Job Segment Location</param>
        public AddressesAdapter(DatabaseType type, string connectionString, DbConnection connection, bool fromSegments) : base(type, connectionString, connection)
        {
            // The {0} placeholder is filled by ToIdList, which produces a bare comma list, so
            // these ids are compared as numbers.
            mGetLocationString = fromSegments
                ? "SELECT LocationId FROM Segments WHERE Id IN( {0} )"
                : "SELECT LocationId FROM Jobs WHERE Id IN( {0} )";
            // This is used after the contact ids are known, to find the addresses owned by those
            // contacts.
            mGetContactAddressString = "SELECT Id FROM Addresses WHERE ContactId IN( {0} )";
            CreateCommands();
        }

        private void CreateCommands()
        {
            DbCommand select = CreateCommand();
            select.CommandText = "SELECT * FROM Addresses WHERE ContactId = @SelectedId;";
            select.Parameters.Add(CreateParameter(select, "@SelectedId"));
            CommandList.Add("Select", select);

            DbCommand selectId = CreateCommand();
            selectId.CommandText = "SELECT * FROM Addresses WHERE Id = @SelectedId;";
            selectId.Parameters.Add(CreateParameter(selectId, "@SelectedId"));
            CommandList.Add("SelectId", selectId);
        }

        #endregion

        #region Methods

        private void UpdateParameters(long id)
        {
            CommandList["Select"].Parameters["@SelectedId"].Value = id;
            CommandList["SelectId"].Parameters["@SelectedId"].Value = id;
        }

        /// <summary>
        /// Runs our command and gets all the addresses associated with a type
        /// </summary>
        /// <param name="id">The id to search for</param>
        /// <param name="fromContact">True to search by ContactId</param>
        public void Execute(long id, bool fromContact)
        {
            UpdateParameters(id);
            DbCommand command = fromContact ? CommandList["Select"] : CommandList["SelectId"];
                //get a proper IDbCommand and tell it to use our connection
            command.Connection = Connection;
            // The previous result table is disposed before it is replaced, because every query
            // method reuses the same field.
            if (m_resultTable != null)
            {
                m_resultTable.Dispose();
            }
            m_resultTable = GetDataTable(command);
        }

        /// <summary>
        /// Return a collection of addresses in our table
        /// </summary>
        /// <returns>A collection of address objects</returns>
        public List<Address> GetAddresses()
        {
            List<Address> newAddresses = new List<Address>();
            var addressRows = ResultsTable.Select();
            foreach (var row in addressRows)
            {
                // AddressType starts as Home and is replaced only when the column holds a defined
                // enum name. The direct casts require Id, ContactId, Latitude and Longitude to be
                // non-null, and UniqueId to be stored as bytes.
                Address ad = new Address((long)row["Id"],
                    new Guid((byte[])row["UniqueId"]),
                    (long)row["ContactId"],
                    AddressType.Home,
                    row["Street"] as string,
                    row["City"] as string,
                    row["State"] as string,
                    row["PostalCode"] as string,
                    row["Country"] as string,
                    (double)row["Latitude"],
                    (double)row["Longitude"],
                    row["MetaData"] as string);
                // Enum.IsDefined with a string matches names exactly and is case-sensitive. A
                // numeric string or an unknown name keeps Home.
                if (row["AddressType"] is string && Enum.IsDefined(typeof(AddressType), row["AddressType"]))
                {
                    ad.AddressType = (AddressType)Enum.Parse(typeof(AddressType), (string)row["AddressType"]);
                }
                newAddresses.Add(ad);
            }

            return newAddresses;
        }

        /// <summary>
        /// Get a collection of unloaded addresses that are associated with a Job/Segment IDs in base.db
        /// </summary>
        /// <param name="itemIds">An array of Job or Segment IDs to search for</param>
        /// <returns>A list of unloaded Address IDs</returns>
        public List<string> GetUnloadedAddresses(string[] itemIds)
        {

            var newCommand = CreateCommand();
            newCommand.CommandText = string.Format(mGetLocationString, ToIdList(itemIds));
            newCommand.Connection = Connection;
            if (m_resultTable != null)
            {
                m_resultTable.Dispose();
            }
            m_resultTable = GetDataTable(newCommand);

            var addressRows = ResultsTable.Select();
            // Ids are returned as invariant strings so they can go straight to the writers'
            // delete-by-id calls.
            return addressRows.Select(row => ((long)row["LocationId"]).ToString(CultureInfo.InvariantCulture)).ToList();
        }

        /// <summary>
        /// Get a collection of unloaded addresses that are associated with Contacts in base.db
        /// </summary>
        /// <param name="contactItemIds">An array of Contact IDs to search for</param>
        /// <returns>A list of unloaded Address IDs</returns>
        public List<string> GetUnloadedContactAddresses(string[] contactItemIds)
        {

            var newCommand = CreateCommand();
            newCommand.CommandText = string.Format(mGetContactAddressString, ToIdList(contactItemIds));
            newCommand.Connection = Connection;
            if (m_resultTable != null)
            {
                m_resultTable.Dispose();
            }
            m_resultTable = GetDataTable(newCommand);

            var addressRows = ResultsTable.Select();
            return addressRows.Select(row => ((long)row["Id"]).ToString(CultureInfo.InvariantCulture)).ToList();
        }

        /// <summary>
        /// Builds a comma separated list holding only the entries that are numeric ids
        /// </summary>
        /// <param name="ids">The ids to join</param>
        /// <returns>A list of ids safe to place into a query</returns>
        private static string ToIdList(IEnumerable<string> ids)
        {
            // Entries that do not parse are dropped, and the rest are rewritten in invariant form.
            // For example, {"12", "x", " 7"} gives "12,7", since NumberStyles.Integer allows
            // surrounding spaces. Null or empty input gives "", which leaves "IN(  )".
            var validIds = (ids ?? Enumerable.Empty<string>())
                .Select(i =>
                {
                    long value;
                    return long.TryParse(i, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
                        ? value.ToString(CultureInfo.InvariantCulture)
                        : null;
                })
                .Where(i => i != null);
            return string.Join(",", validIds);
        }
        #endregion
    }
}

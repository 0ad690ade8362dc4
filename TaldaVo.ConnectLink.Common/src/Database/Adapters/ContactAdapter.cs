/*
 * Reads rows from the Contacts table into Contact objects, and the constructor decides how the
 * query is built. Some constructors put fixed text in mQueryString (by id, by unique id, by name
 * and home street, or all rows), which CommandText hands out. Others register a parameterised
 * "Select" command, which Execute(long) rebinds and runs on the shared connection. GetContacts
 * turns whatever ResultsTable currently holds into contacts and fills each one's four addresses
 * through an AddressesAdapter on the same connection. GetUnloadedContacts uses the format strings
 * set by the fromSegments constructor to collect the inspector and customer ids referenced by
 * given Segments or Jobs rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.Database.Adapters
{
	/// <summary>
	/// Contact adapter.
	/// </summary>
	public class ContactAdapter : AdapterBase
	{
		#region Member Variables

		/// <summary>
		/// The mQueryString of query.
		/// </summary>
		private readonly string mQueryString = "";

		/// <summary>
		/// The string to find customers.
		/// </summary>
		private readonly string mGetCustomerString = "";

		/// <summary>
		/// The string to find inspectors.
		/// </summary>
		private readonly string mGetInspectorString = "";

		#endregion Member Variables

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="connectionString"></param>
		/// <param name="contactId"></param>
		public ContactAdapter(DatabaseType type, string connectionString, long contactId)
			: base(type, connectionString)
		{
			// The id is a long, so only its digits and sign are placed into the SQL text; for
			// example, 42 gives "SELECT * FROM Contacts WHERE Id = 42;".
			mQueryString = string.Format("SELECT * FROM Contacts WHERE Id = {0};", contactId);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="connectionString"></param>
		/// <param name="uniqueId"></param>
		public ContactAdapter(DatabaseType type, string connectionString, Guid uniqueId)
			: base(type, connectionString)
		{
			// The text lives in mQueryString, while the GUID value is bound on a "Select" command
			// whose own CommandText stays unset; GetParameters below hands that command's
			// parameters out. DbType is set explicitly to Guid for this parameter.
			DbCommand selectCommand = CreateCommand();
			mQueryString = "SELECT * FROM Contacts WHERE UniqueId = @UniqueId;";
			selectCommand.Parameters.Add(CreateParameter(selectCommand, "@UniqueId"));
			selectCommand.Parameters["@UniqueId"].DbType = DbType.Guid;
			selectCommand.Parameters["@UniqueId"].Value = uniqueId;
			CommandList.Add("Select", selectCommand);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="connectionString"></param>
		/// <param name="contactId"></param>
		/// <param name="connection"></param>
		public ContactAdapter(DatabaseType type, string connectionString, long contactId, DbConnection connection)
			: base(type, connectionString, connection)
		{
			mQueryString = string.Format("SELECT * FROM Contacts WHERE Id = {0};", contactId);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="connectionString"></param>
		/// <param name="connection"></param>
		public ContactAdapter(DatabaseType type, string connectionString, DbConnection connection)
			: base(type, connectionString, connection)
		{
			// Only the constructors that call CreateCommands can use Execute(long), because it
			// rebinds the @ContactId parameter created there.
			CreateCommands();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="connectionString"></param>
		/// <param name="contact"></param>
		public ContactAdapter(DatabaseType type, string connectionString, Contact contact)
			: base(type, connectionString)
		{
			// The inner join matches a contact by first name, last name and the street of one of
			// its Addresses rows. A contact with no address row can't match, and a contact
			// matching on several address rows comes back once per matching row.
			DbCommand selectCommand = CreateCommand();
			mQueryString = "SELECT * FROM Contacts INNER JOIN Addresses On Contacts.Id=Addresses.ContactId WHERE Contacts.FirstName = @FirstName AND Contacts.LastName = @LastName "
				+ "AND Addresses.Street = @Street;";
			selectCommand.Parameters.Add(CreateParameter(selectCommand, "@FirstName"));
			selectCommand.Parameters.Add(CreateParameter(selectCommand, "@LastName"));
			selectCommand.Parameters.Add(CreateParameter(selectCommand, "@Street"));
			selectCommand.Parameters["@FirstName"].Value = contact.FirstName;
			selectCommand.Parameters["@LastName"].Value = contact.LastName;
			// contact.Address must be non-null here, since its Street is read while the parameters
			// are filled.
			selectCommand.Parameters["@Street"].Value = contact.Address.Street;
			CommandList.Add("Select", selectCommand);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="connectionString"></param>
		public ContactAdapter(DatabaseType type, string connectionString)
			: base(type, connectionString)
		{
			mQueryString = string.Format("SELECT * FROM Contacts;");
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="connectionString"></param>
		/// <param name="connection"></param>
		/// <param name="fromSegments"></param>
		public ContactAdapter(DatabaseType type, string connectionString, DbConnection connection, bool fromSegments)
			: base(type, connectionString, connection)
		{
			// {0} is later filled with a comma-separated id list by GetUnloadedContacts, and
			// fromSegments picks whether those ids refer to Segments or Jobs rows. CreateCommands
			// also runs, so this instance can use Execute(long) as well.
			mGetInspectorString = fromSegments ? "SELECT InspectorId FROM Segments WHERE Id IN( {0} )" : "SELECT InspectorId FROM Jobs WHERE Id IN( {0} )";
			mGetCustomerString = fromSegments ? "SELECT CustomerId FROM Segments WHERE Id IN( {0} )" : "SELECT CustomerId FROM Jobs WHERE Id IN( {0} )";
			CreateCommands();
		}

		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// Executes the select command.
		/// </summary>
		/// <param name="contactId"></param>
		public void Execute(long contactId)
		{
			// Rebinds @ContactId and runs the prepared command on the shared connection, so one
			// adapter can serve many ids in turn, as SegmentAdapter.GetSegments does for customers
			// and inspectors.
			UpdateParameters(contactId);
			DbCommand cmd = CommandList["Select"];
			cmd.Connection = Connection;
			// The old result table is disposed before it is replaced, so repeated calls don't keep
			// earlier tables alive.
			if (m_resultTable != null)
				m_resultTable.Dispose();

			m_resultTable = GetDataTable(cmd);
		}

		/// <summary>
		/// Gets the unloaded contacts.
		/// </summary>
		/// <param name="itemIds"></param>
		/// <returns></returns>
		public List<string> GetUnloadedContacts(string[] itemIds)
		{
			// Each id is parsed as a long and reprinted in invariant culture, so the list holds
			// only integer text; a non-numeric entry throws FormatException before any query runs.
			// For example, {"12", "7"} with the segments variant gives "SELECT InspectorId FROM
			// Segments WHERE Id IN( 12,7 )".
			string idList = string.Join(",", itemIds.Select(id => long.Parse(id, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
			DbCommand cmd = CreateCommand();
			cmd.CommandText = string.Format(mGetInspectorString, idList);
			cmd.Connection = Connection;
			if (m_resultTable != null)
				m_resultTable.Dispose();

			m_resultTable = GetDataTable(cmd);
			DataRow[] rows = ResultsTable.Select();
			// Each InspectorId is cast straight to long, so a NULL in that column throws
			// InvalidCastException.
			List<string> contactIds = rows.Select(row => ((long)row["InspectorId"]).ToString(CultureInfo.InvariantCulture)).ToList();
			// The same command object is reused with the customer text. The result lists inspector
			// ids first and then customer ids, with duplicates kept as they appear.
			cmd.CommandText = string.Format(mGetCustomerString, idList);
			cmd.Connection = Connection;
			if (m_resultTable != null)
				m_resultTable.Dispose();

			m_resultTable = GetDataTable(cmd);
			rows = ResultsTable.Select();
			contactIds.AddRange(rows.Select(row => ((long)row["CustomerId"]).ToString(CultureInfo.InvariantCulture)));
			return contactIds;
		}

        /// <summary>
        /// Gets the contacts.
        /// </summary>
        /// <returns></returns>
        public List<Contact> GetContacts()
        {
            List<Contact> contacts = new List<Contact>();
            DataRow[] rows = ResultsTable.Select();
            // One AddressesAdapter on the same connection serves every row and is disposed after
            // the loop.
            AddressesAdapter adapter = new AddressesAdapter(DataBaseType, ConnectionString, Connection);
            foreach (DataRow row in rows)
            {
                // Each contact starts with four blank Address objects, which stay in place when
                // the contact has no address rows.
                Contact contact = new Contact((long)row["Id"], new Guid((byte[])row["UniqueId"]), row["Title"] as string, row["FirstName"] as string, row["LastName"] as string,
                    row["Company"] as string, row["EmailAddress"] as string, row["WebAddress"] as string, row["HomeNumber"] as string, row["BusinessNumber"] as string,
                    row["MobileNumber"] as string, row["FaxNumber"] as string, new Address(), new Address(), new Address(), new Address(), row["MetaData"] as string);
                // Loads the address rows for this contact's ItemId into the shared adapter,
                // replacing its previous result.
                adapter.Execute(contact.ItemId, true);
                List<Address> addresses = adapter.GetAddresses();
                if (addresses.Count > 0)
                {
                    foreach (Address address in addresses)
                    {
                        // Each address replaces the slot for its type, so when two rows share a
                        // type the later one wins; for example, two Business rows leave the second
                        // as BusinessAddress.
                        switch (address.AddressType)
                        {
                            case AddressType.Home:
                                contact.Address = address;
                                break;

                            case AddressType.Business:
                                contact.BusinessAddress = address;
                                break;

                            case AddressType.Billing:
                                contact.BillingAddress = address;
                                break;

                            case AddressType.Other:
                                contact.OtherAddress = address;
                                break;

                            // Any type outside the four handled ones is stored as the home
                            // address.
                            default:
                                contact.Address = address;
                                break;
                        }
                    }
                }
                contacts.Add(contact);
            }
            adapter.Dispose();
            return contacts;
        }

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Creates the commands.
		/// </summary>
		private void CreateCommands()
		{
			// Prepares the by-id query once; Execute(long) only changes the @ContactId value on
			// later calls.
			DbCommand selectCommand = CreateCommand();
			selectCommand.CommandText = "SELECT * FROM Contacts WHERE Id = @ContactId;";
			selectCommand.Parameters.Add(CreateParameter(selectCommand, "@ContactId"));
			CommandList.Add("Select", selectCommand);
		}

		/// <summary>
		/// Updates the parameters of the commands.
		/// </summary>
		/// <param name="contactId"></param>
		private void UpdateParameters(long contactId)
		{
			CommandList["Select"].Parameters["@ContactId"].Value = contactId;
		}

		#endregion Private Methods

		#region Member Properties

		/// <summary>
		/// Gets the parameters.
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		protected override DbParameterCollection GetParameters(IDbCommand command)
		{
			// Returns the Select command's parameters when one was registered, otherwise null. The
			// constructors that only set mQueryString by id or for all rows register none.
			return CommandList.ContainsKey("Select") ? CommandList["Select"].Parameters : null;
		}

		/// <summary>
		/// Gets the command type.
		/// </summary>
		protected override CommandType CommandType
		{
			get { return CommandType.Text; }
		}

		/// <summary>
		/// Gets the command text.
		/// </summary>
		protected override string CommandText
		{
			// Empty for the constructors that only prepare a command, because they never assign
			// mQueryString.
			get { return mQueryString; }
		}
		#endregion Member Properties
	}
}

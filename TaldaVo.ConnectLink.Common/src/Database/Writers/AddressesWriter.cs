/*
 * Writes a list of Address objects into the Addresses table and deletes rows from it, using
 * commands that CreateCommands builds once and stores in CommandList under fixed names. Execute
 * calls WriteAddress for each address inside one transaction. WriteAddress first has
 * UpdateCommands copy the address fields into the shared parameters of the Find, Update, Insert
 * and ManualInsert commands, then chooses which one to run. When the connection's DataSource is
 * not "jobs", the row is matched by UniqueId and the contact id is looked up in Contacts; when it
 * is "jobs", the row is matched by ItemId. Both delete methods reuse the Delete command, whose
 * text is rebuilt from mDeleteSql on each call with the ids written into it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using TaldaVo.Common.Exceptions;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.Database.Writers
{
    public class AddressesWriter : DatabaseInteractionObject
    {
        #region Constructor
        /// <summary>
        /// Takes the addresses to write or delete. A null or empty list throws before any command
        /// is built, so an object made here always holds at least one address.
        /// </summary>
        public AddressesWriter(DatabaseType type, string connectionString,
            List<Address> addresses, DbConnection connection)
            : base(type, connectionString, connection)
        {
            if (addresses == null || addresses.Count == 0)
            {
                throw new ArgumentNullException("type");
            }

            mAddresses = addresses;

            CreateCommands();
        }

        /// <summary>
        /// Builds the same commands but leaves mAddresses null. Execute and ExecuteDelete both read
        /// mAddresses, so ExecuteDeleteById, which takes its ids as an argument, is the method that
        /// does not depend on it.
        /// </summary>
        public AddressesWriter(DatabaseType type, string connectionString, DbConnection connection) : base(type, connectionString, connection)
        {
            CreateCommands();
        }
        #endregion
        #region Member Variables

        /// <summary>
        /// The caller's list reference is stored as is, so ItemId values assigned in the jobs
        /// branch of WriteAddress land in the caller's own Address objects.
        /// </summary>
        private List<Address> mAddresses;

        /// <summary>
        /// Holds the delete text with a {0} placeholder. It is kept here rather than on the Delete
        /// command, which has no text until a delete method fills in the ids.
        /// </summary>
        private string mDeleteSql = "";

        #endregion

        #region Methods

        /// <summary>
        /// Builds every command once and registers it in CommandList. Renaming a key means changing
        /// every lookup of it in UpdateCommands, WriteAddress and the delete methods.
        /// </summary>
        private void CreateCommands()
        {
            //
            // Updates Addresses
            //
            DbCommand updateCommand = CreateCommand();

            updateCommand.CommandText =
                "UPDATE Addresses SET " +
                "ContactId=@ContactId, " +
                "UniqueId=@UniqueId, " +
                "AddressType=@AddressType, " +
                "Street=@Street, " +
                "City=@City, " +
                "State=@State, " +
                "PostalCode=@PostalCode, " +
                "Country=@Country, " +
                "Latitude=@Latitude, " +
                "Longitude=@Longitude, " +
                "MetaData=@MetaData " +
                "WHERE Id = @Id;";

            // Each name must match a placeholder in the text and the name UpdateCommands and
            // WriteAddress use when setting values. WriteAddress may later replace @Id with the id
            // found by FindUnique and replace @ContactId with the looked-up contact id.
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@ContactId"));
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@UniqueId"));
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@AddressType"));
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@Street"));
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@City"));
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@State"));
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@PostalCode"));
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@Country"));
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@Latitude"));
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@Longitude"));
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@MetaData")); 
            updateCommand.Parameters.Add(CreateParameter(updateCommand, "@Id"));

            CommandList.Add("Update", updateCommand);

            //
            // Deletes Addresses
            //
            DbCommand deleteCommand = CreateCommand();

            // The ids are written straight into this text with string.Format, so the Delete
            // command carries no parameters.
            mDeleteSql = "DELETE FROM Addresses WHERE Id IN( {0} );";

            CommandList.Add("Delete", deleteCommand);

            //
            // Inserts rows
            //
            DbCommand insertCommand = CreateCommand();

            // The trailing SELECT makes ExecuteScalar return the rowid SQLite assigned to the new
            // row. WriteAddress uses that value to detect a failed insert and, in the jobs branch,
            // to set ItemId.
            insertCommand.CommandText =
                "INSERT INTO Addresses " +
                "(ContactId, UniqueId, " +
                "AddressType, Street, City, State, PostalCode, Country, Latitude, Longitude, MetaData) " +
                "VALUES " +
                "(@ContactId,@UniqueId,@AddressType,@Street,@City" +
                ",@State,@PostalCode,@Country,@Latitude,@Longitude, @MetaData); " +
                "SELECT last_insert_rowid() AS Id;";

            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@ContactId"));
            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@UniqueId"));
            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@AddressType"));
            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@Street"));
            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@City"));
            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@State"));
            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@PostalCode"));
            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@Country"));
            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@Latitude"));
            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@Longitude"));
            insertCommand.Parameters.Add(CreateParameter(insertCommand, "@MetaData"));
            CommandList.Add("Insert", insertCommand);

            //
            // Manual insert command
            //
            DbCommand manualInsert = CreateCommand();

            // Same columns as Insert plus Id taken from @Id, so a row can be written under an id
            // the caller chooses. It has no trailing SELECT, so it returns no new id.
            manualInsert.CommandText =
                "INSERT INTO Addresses " +
                "(Id, ContactId, UniqueId, " +
                "AddressType, Street, City, State, PostalCode, Country, Latitude, Longitude, MetaData) " +
                "VALUES " +
                "(@Id, @ContactId,@UniqueId,@AddressType,@Street,@City" +
                ",@State,@PostalCode,@Country,@Latitude,@Longitude, @MetaData);";

            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@Id"));
            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@ContactId"));
            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@UniqueId"));
            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@AddressType"));
            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@Street"));
            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@City"));
            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@State"));
            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@PostalCode"));
            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@Country"));
            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@Latitude"));
            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@Longitude"));
            manualInsert.Parameters.Add(CreateParameter(manualInsert, "@MetaData"));

            CommandList.Add("ManualInsert", manualInsert);

            //
            // Finds Addresses
            //
            DbCommand findCommand = CreateCommand();

            // @Id is set from ItemId by UpdateCommands. A null scalar means no row has that id.
            findCommand.CommandText =
                "SELECT Id FROM Addresses WHERE Id = @Id";

            findCommand.Parameters.Add(CreateParameter(findCommand, "@Id"));

            CommandList.Add("Find", findCommand);

            //
            // Finds addresses
            //
            DbCommand findUnique = CreateCommand();

            // Looks an address up by its UniqueId. WriteAddress sets @guid and gives it DbType
            // Guid before each run.
            findUnique.CommandText =
                "SELECT Id FROM Addresses WHERE UniqueId = @guid";

            findUnique.Parameters.Add(CreateParameter(findUnique, "@guid"));

            CommandList.Add("FindUnique", findUnique);

            DbCommand findUniqueContact = CreateCommand();

            // Finds the contact through the address's own existing row: it returns the Contacts.Id
            // equal to the ContactId stored on the Addresses row whose UniqueId is @guid. It
            // therefore yields nothing for an address that has no row yet or whose contact row is
            // missing.
            findUniqueContact.CommandText =
                "SELECT Id FROM Contacts WHERE Id = (SELECT ContactId FROM Addresses WHERE UniqueId = @guid)";

            findUniqueContact.Parameters.Add(CreateParameter(findUniqueContact, "@guid"));
            CommandList.Add("FindUniqueContactId", findUniqueContact);

            DbCommand findUniqueContactId = CreateCommand();

            // The @Id parameter receives a contact's UniqueId (address.ContactUniqueId in
            // WriteAddress), and the query returns that contact's Id.
            findUniqueContactId.CommandText =
                "SELECT Id FROM Contacts WHERE UniqueId = @Id";

            findUniqueContactId.Parameters.Add(CreateParameter(findUniqueContactId, "@Id"));
            CommandList.Add("FindContactId", findUniqueContactId);
        }

        private void UpdateCommands(Address address)
        {
            DbCommand find = CommandList["Find"];
            DbCommand update = CommandList["Update"];
            DbCommand insert = CommandList["Insert"];
            DbCommand manual = CommandList["ManualInsert"];

            find.Parameters["@Id"].Value = update.Parameters["@Id"].Value = manual.Parameters["@Id"].Value = address.ItemId;

            insert.Parameters["@ContactId"].Value = manual.Parameters["@ContactId"].Value = 
                update.Parameters["@ContactId"].Value = address.ContactId;

            insert.Parameters["@UniqueId"].Value = manual.Parameters["@UniqueId"].Value = 
                update.Parameters["@UniqueId"].Value = address.UniqueId;

            // AddressType is written as the text from its ToString().
            insert.Parameters["@AddressType"].Value =
                update.Parameters["@AddressType"].Value =
                manual.Parameters["@AddressType"].Value = address.AddressType.ToString();

            insert.Parameters["@Street"].Value  =
                manual.Parameters["@Street"].Value = update.Parameters["@Street"].Value  = address.Street;

            insert.Parameters["@City"].Value =
                manual.Parameters["@City"].Value = update.Parameters["@City"].Value = address.City;
            
            insert.Parameters["@State"].Value =
                manual.Parameters["@State"].Value = update.Parameters["@State"].Value = address.State;
            
            insert.Parameters["@PostalCode"].Value =
                manual.Parameters["@PostalCode"].Value = update.Parameters["@PostalCode"].Value = address.PostalCode;
            
            insert.Parameters["@Country"].Value =
                manual.Parameters["@Country"].Value = update.Parameters["@Country"].Value = address.Country;
            
            insert.Parameters["@Latitude"].Value = manual.Parameters["@Latitude"].Value = 
                update.Parameters["@Latitude"].Value = address.Latitude;
            
            insert.Parameters["@Longitude"].Value = manual.Parameters["@Longitude"].Value =
                update.Parameters["@Longitude"].Value = address.Longitude;

            insert.Parameters["@MetaData"].Value =
                update.Parameters["@MetaData"].Value =
                manual.Parameters["@MetaData"].Value = address.MetaData;

        }

        /// <summary>
        /// Writes every address in one transaction. An exception from any WriteAddress leaves the
        /// loop before Commit, so the transaction is disposed without being committed.
        /// </summary>
        public void Execute()
        {
            DbConnection database = Connection;
            using (DbTransaction transaction = database.BeginTransaction())
            {
                foreach (Address address in mAddresses)
                {
                    WriteAddress(database, address);
                
                }

                //
                // If we got here without exception then commit
                //
                transaction.Commit();
            }
        }

        /// <summary>
        /// Deletes the listed addresses' rows with one statement. Addresses whose ItemId is
        /// InvalidId are left out of the id list.
        /// </summary>
        public void ExecuteDelete()
        {
            DbConnection database = Connection;
            using (DbTransaction transaction = database.BeginTransaction())
            {
                //
                // Get the command to be used
                //
                DbCommand deleteCommand = CommandList["Delete"];

                deleteCommand.Connection = database;
                // For example, ItemIds 5, InvalidId and 12 give "DELETE FROM Addresses WHERE Id
                // IN( 5,12 );".
                var addressIds = mAddresses.Select(i => i.ItemId).Where(i => i != DatabaseItem.InvalidId).Select(i => i.ToString()).ToArray();

                //
                // Replace the format {0} with address Ids specified to delete
                //
                deleteCommand.CommandText = string.Format(mDeleteSql, string.Join(",", addressIds));
                deleteCommand.ExecuteNonQuery();
                transaction.Commit();

            }
        }

        /// <summary>
        /// Deletes rows by id strings the caller supplies, ignoring mAddresses. A null list throws
        /// from Where after the transaction has begun.
        /// </summary>
        public void ExecuteDeleteById(List<string> addressIds)
        {
            DbConnection database = Connection;
            using (DbTransaction transaction = database.BeginTransaction())
            {
                //
                // Get the command to be used
                //
                DbCommand deleteCommand = CommandList["Delete"];

                deleteCommand.Connection = database;
                // Only strings that parse as a long reach the SQL. For example, "7", "abc" and "9"
                // become "DELETE FROM Addresses WHERE Id IN( 7,9 );".
                var addressIdsArray = addressIds.Where(i => { long id; return long.TryParse(i, out id); }).ToArray();
                //
                // Replace the format {0} with address Ids specified to delete
                //
                deleteCommand.CommandText = string.Format(mDeleteSql, string.Join(",", addressIdsArray));
                deleteCommand.ExecuteNonQuery();
                transaction.Commit();

            }
        }

        /// <summary>
        /// Writes one address using the values UpdateCommands sets. Outside the "jobs" data source,
        /// both the row and the contact id are resolved by UniqueId. With "jobs", the row is found
        /// by ItemId and address.ContactId is used as given.
        /// </summary>
        private void WriteAddress(DbConnection connection, Address address)
        {
            //
            // Update the commands
            //
            UpdateCommands(address);

            //
            // We only need the mobile stuff
            //
            if (connection.DataSource != "jobs")
            {
                // First resolves the contact id, because the value found here replaces the
                // @ContactId that UpdateCommands copied from the address.
                var contactIdCommand = CommandList["FindUniqueContactId"];
                contactIdCommand.Connection = connection;
                contactIdCommand.Parameters["@guid"].Value = address.UniqueId;
                contactIdCommand.Parameters["@guid"].DbType = System.Data.DbType.Guid;
                var result = contactIdCommand.ExecuteScalar();
                long contactId;
                // A result that is not a long, such as null for an address with no row yet, falls
                // back to looking the contact up by ContactUniqueId. That second lookup is skipped
                // when ContactUniqueId is Guid.Empty.
                if (!(result is long))
                {
                    if (address.ContactUniqueId != Guid.Empty)
                    {
                        contactIdCommand = CommandList["FindContactId"];
                        contactIdCommand.Connection = connection;
                        contactIdCommand.Parameters["@Id"].Value = address.ContactUniqueId;
                        result = contactIdCommand.ExecuteScalar();
                    }
                    // If neither lookup gives a long, Int64.MinValue becomes the contact id. This
                    // makes the cast below succeed on every path, and that value is then written
                    // into the row's ContactId.
                    if (!(result is long))
                    {
                        result = Int64.MinValue;
                    }
                }
                contactId = (long) result;


                //
                // Check if it needs updated
                //
                DbCommand findUnique = CommandList["FindUnique"];
                findUnique.Connection = connection;
                findUnique.Parameters["@guid"].Value = address.UniqueId;
                findUnique.Parameters["@guid"].DbType = System.Data.DbType.Guid;
                object dbObj = findUnique.ExecuteScalar();
                // An existing row with this UniqueId is updated under the Id read from the
                // database, which replaces the ItemId-based @Id set by UpdateCommands.
                if (dbObj is Int64)
                {
                    //
                    // It does update
                    //
                    DbCommand updateCommand = CommandList["Update"];
                    updateCommand.Parameters["@Id"].Value = (long)dbObj;
                    updateCommand.Parameters["@ContactId"].Value = contactId;
                    updateCommand.Connection = connection;
                    updateCommand.ExecuteNonQuery();
                }
                else
                {
                    //
                    // Must insert
                    //
                    DbCommand insertCommand = CommandList["Insert"];
                    // The new row gets its Id from the database. The returned id is only tested
                    // against null here, and address.ItemId is left unchanged.
                    insertCommand.Parameters["@ContactId"].Value = contactId;
                    insertCommand.Connection = connection;
                    dbObj = insertCommand.ExecuteScalar();
                    if (dbObj == null)
                    {
                        throw new DatabaseException(DataConnectionMode.InProgress, 
                            "Unable to insert Address into database", null);
                    }
                
                }
            }
            else //Jobs
            {
                //
                // Check if it exists first
                //
                if (address.ItemId != DatabaseItem.InvalidId)
                {
                    //
                    // We can go get it
                    //
                    DbCommand findCommand = CommandList["Find"];
                    // @Id already holds ItemId from UpdateCommands, so Find needs no new values. A
                    // non-null scalar means the row exists.
                    findCommand.Connection = connection;
                    if (findCommand.ExecuteScalar() != null)
                    {
                        //
                        // Found row, so update
                        //
                        DbCommand updateCommand = CommandList["Update"];

                        // Update runs with every value from UpdateCommands, including
                        // address.ContactId.
                        updateCommand.Connection = connection;
                        updateCommand.ExecuteNonQuery();

                    }
                    else
                    {
                        //
                        // Something is wrong
                        //
                        DbCommand insertCommand = CommandList["Insert"];
                        //
                        // Insert it
                        //
                        insertCommand.Parameters["@ContactId"].Value = address.ContactId;
                        // When ItemId has no row, the plain Insert is used rather than
                        // ManualInsert. The row therefore gets a new database id, which replaces
                        // ItemId below instead of keeping the old one.
                        insertCommand.Connection = connection;
                        object obj = insertCommand.ExecuteScalar();
                        if (obj == null)
                        {
                            throw new DatabaseException(DataConnectionMode.InProgress,
                                "Unable to insert Address into database", null);
                        }

                        //
                        // Get the Id from the database
                        //
                        address.ItemId = (System.Int64)obj;

                    }
                }
                else
                {
                    //
                    // Insert it
                    //
                    DbCommand insertCommand = CommandList["Insert"];
                    // An address without a database id takes the id returned by the trailing
                    // SELECT. For example, an InvalidId address inserted as rowid 42 leaves with
                    // ItemId 42.
                    insertCommand.Parameters["@ContactId"].Value = address.ContactId;
                    insertCommand.Connection = connection;
                    object obj = insertCommand.ExecuteScalar();
                    if (obj == null)
                    {
                        throw new DatabaseException(DataConnectionMode.InProgress, "Unable to insert Address into database", null);
                    }
                    //
                    // Get the Id from the database
                    //
                    address.ItemId = (System.Int64)obj;
                }
            }
        }
        #endregion
    }
}

/*
 * Saves Contact objects into a Contacts table and deletes them, using parameterized commands built
 * once in the constructor and stored in the inherited CommandList under the keys Update, Insert,
 * Delete, Find and FindUnique. Before each contact is written, UpdateCommands copies its fields
 * into the Update, Insert and Find parameters, and UpdateContact then picks which of those
 * commands to run. When writing, a row is matched by the contact's ItemId if the connection's
 * DataSource is "jobs", and by its UniqueId otherwise. Each public Execute method runs its
 * statements inside one transaction, committed only after every statement has run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using System.Linq;

namespace TaldaVo.ConnectLink.Common.Database.Writers
{
    public class ContactWriter : DatabaseInteractionObject
    {
        /// <summary>
        /// Contacts written by Execute or deleted by ExecuteDelete; the single-contact constructor
        /// wraps its argument in a new list.
        /// </summary>
        private List<Contact> mContacts;
        /// <summary>
        /// Delete statement template; {0} is replaced on each delete call with a comma-separated
        /// list of ids or parameter names, because the length of the IN list changes from call to
        /// call.
        /// </summary>
        private string mDeleteSql = "";

        public ContactWriter(DatabaseType type, string connectionString, List<Contact> contacts, DbConnection connection)
            : base(type, connectionString, connection)
        {
            // Rejects both a null and an empty list, so a writer built this way always holds at
            // least one contact.
            if (contacts == null || contacts.Count == 0)
            {
                throw new ArgumentNullException("type");
            }

            mContacts = contacts;

            CreateCommands();
        }

        /// <summary>
        /// Leaves mContacts unset; of the public operations, only ExecuteDeleteById does not read
        /// it.
        /// </summary>
        public ContactWriter(DatabaseType type, string connectionString, DbConnection connection)
            : base(type, connectionString, connection)
        {
            CreateCommands();
        }

        /// <summary>
        /// Uses the base constructor that takes no DbConnection argument.
        /// </summary>
        public ContactWriter(DatabaseType type, string connectionString, Contact contact)
            : base(type, connectionString)
        {
            if (contact == null)
            {
                throw new ArgumentNullException("contact");
            }

            mContacts = new List<Contact>();
            mContacts.Add(contact);
            CreateCommands();
        }

        /// <summary>
        /// Every command is created once here and reused for each contact, with only parameter
        /// values changing between rows; the Delete command gets its text later because its IN list
        /// is built per call.
        /// </summary>
        private void CreateCommands()
        {
            DbCommand sqlUpdateCommand = CreateCommand();
            sqlUpdateCommand.CommandText = "UPDATE Contacts SET " +
                                           "UniqueId=@UniqueId, " +
                                           "Title=@Title, " +
                                           "FirstName=@FirstName, " +
                                           "LastName=@LastName, " +
                                           "Company=@Company, " +
                                           "EmailAddress=@EmailAddress, " +
                                           "WebAddress=@WebAddress, " +
                                           "HomeNumber=@HomeNumber, " +
                                           "BusinessNumber=@BusinessNumber, " +
                                           "MobileNumber=@MobileNumber, " +
                                           "FaxNumber=@FaxNumber, " +
                                           "MetaData=@MetaData " + 
                                           "WHERE Id=@Id;";
            
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@UniqueId"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@Title"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@FirstName"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@LastName"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@Company"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@EmailAddress"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@WebAddress"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@HomeNumber"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@BusinessNumber"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@MobileNumber"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@FaxNumber"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@MetaData"));
            sqlUpdateCommand.Parameters.Add(CreateParameter(sqlUpdateCommand, "@Id"));

            CommandList.Add("Update", sqlUpdateCommand);

            DbCommand sqlInsertCommand = CreateCommand();
            // The trailing SELECT returns the rowid SQLite assigned to the new row, so
            // ExecuteScalar on this command yields the new Id, which UpdateContact checks for null
            // and may store in the contact.
            sqlInsertCommand.CommandText = "INSERT INTO Contacts (UniqueId, Title, FirstName, LastName, Company, EmailAddress, WebAddress, HomeNumber, BusinessNumber, MobileNumber, FaxNumber, MetaData) " +
                                           "VALUES (@UniqueId, @Title, @FirstName, @LastName, @Company, @EmailAddress, @WebAddress, @HomeNumber, @BusinessNumber, @MobileNumber, @FaxNumber, @MetaData); " +
                                           "SELECT last_insert_rowid() AS Id;";
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@UniqueId"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@Title"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@FirstName"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@LastName"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@Company"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@EmailAddress"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@WebAddress"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@HomeNumber"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@BusinessNumber"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@MobileNumber"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@FaxNumber"));
            sqlInsertCommand.Parameters.Add(CreateParameter(sqlInsertCommand, "@MetaData"));

            CommandList.Add("Insert", sqlInsertCommand);

            DbCommand sqlDeleteCommand = CreateCommand();
            // No parameters are attached here; each delete method fills the placeholder, and
            // ExecuteDeleteById also adds its own parameters.
            mDeleteSql = "DELETE FROM Contacts WHERE Id IN( {0} );";
            CommandList.Add("Delete", sqlDeleteCommand);

            DbCommand sqlFindCommand = CreateCommand();
            sqlFindCommand.CommandText = "SELECT Id FROM Contacts WHERE Id = @Id";
            sqlFindCommand.Parameters.Add(CreateParameter(sqlFindCommand, "@Id"));
            CommandList.Add("Find", sqlFindCommand);

            DbCommand sqlFindUniqueCommand = CreateCommand();
            // Matches on UniqueId rather than Id, so a contact can be located in a database whose
            // row ids differ from the contact's ItemId.
            sqlFindUniqueCommand.CommandText = "SELECT Id FROM Contacts WHERE UniqueId = @guid";
            sqlFindUniqueCommand.Parameters.Add(CreateParameter(sqlFindUniqueCommand, "@guid"));
            CommandList.Add("FindUnique", sqlFindUniqueCommand);
        }

        private void UpdateCommands(Contact contact)
        {
            DbCommand sqlFindCommand = CommandList["Find"];
            DbCommand sqlUpdateCommand = CommandList["Update"];
            DbCommand sqlInsertCommand = CommandList["Insert"];
            
            sqlFindCommand.Parameters["@Id"].Value = sqlUpdateCommand.Parameters["@Id"].Value = contact.ItemId;

            sqlUpdateCommand.Parameters["@UniqueId"].Value = sqlInsertCommand.Parameters["@UniqueId"].Value = contact.UniqueId;
            sqlUpdateCommand.Parameters["@Title"].Value = sqlInsertCommand.Parameters["@Title"].Value = contact.Title;
            sqlUpdateCommand.Parameters["@FirstName"].Value = sqlInsertCommand.Parameters["@FirstName"].Value = contact.FirstName;
            sqlUpdateCommand.Parameters["@LastName"].Value = sqlInsertCommand.Parameters["@LastName"].Value = contact.LastName;
            sqlUpdateCommand.Parameters["@Company"].Value = sqlInsertCommand.Parameters["@Company"].Value = contact.Company;
            sqlUpdateCommand.Parameters["@EmailAddress"].Value = sqlInsertCommand.Parameters["@EmailAddress"].Value = contact.EmailAddress;
            sqlUpdateCommand.Parameters["@WebAddress"].Value = sqlInsertCommand.Parameters["@WebAddress"].Value = contact.WebAddress;
            sqlUpdateCommand.Parameters["@HomeNumber"].Value = sqlInsertCommand.Parameters["@HomeNumber"].Value = contact.HomeNumber;
            sqlUpdateCommand.Parameters["@BusinessNumber"].Value = sqlInsertCommand.Parameters["@BusinessNumber"].Value = contact.BusinessNumber;
            sqlUpdateCommand.Parameters["@MobileNumber"].Value = sqlInsertCommand.Parameters["@MobileNumber"].Value = contact.MobileNumber;
            sqlUpdateCommand.Parameters["@FaxNumber"].Value = sqlInsertCommand.Parameters["@FaxNumber"].Value = contact.FaxNumber;
            sqlUpdateCommand.Parameters["@MetaData"].Value = sqlInsertCommand.Parameters["@MetaData"].Value = contact.MetaData;
        }

        public void Execute()
        {
            DbConnection connection = Connection;

            // If any contact throws, control leaves the using block before Commit, so the
            // transaction is disposed uncommitted and none of this batch's writes are committed.
            using (DbTransaction transaction = connection.BeginTransaction())
            {
                foreach (Contact e in mContacts)
                {
                    UpdateContact(connection, e);
                }

                transaction.Commit();
            }
        }

        public void ExecuteDelete()
        {
            DbConnection connection = Connection;

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                DbCommand sqlCommand = CommandList["Delete"];
                sqlCommand.Connection = connection;

                // Contacts still holding DatabaseItem.InvalidId are dropped; e.g. ItemIds 3,
                // InvalidId and 7 produce DELETE FROM Contacts WHERE Id IN( 3,7 );.
                string[] contactIds = mContacts.Select(i => i.ItemId).Where(i => i != DatabaseItem.InvalidId).Select(i => i.ToString()).ToArray();

                sqlCommand.CommandText = string.Format(mDeleteSql, String.Join(",", contactIds));

                sqlCommand.ExecuteNonQuery();

                transaction.Commit();
            }
        }

        public void ExecuteDeleteById(List<string> contactIds)
        {
            DbConnection connection = Connection;

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                DbCommand sqlCommand = CommandList["Delete"];
                sqlCommand.Connection = connection;

                var ids = contactIds.ToArray();

                // Clears parameters left from an earlier call, so the command holds exactly one
                // parameter per id in this list.
                sqlCommand.Parameters.Clear();
                string[] parameterNames = new string[ids.Length];
                for (int i = 0; i < ids.Length; i++)
                {
                    // Names run @id0, @id1 and so on; for the ids "4" and "9" the text becomes
                    // DELETE FROM Contacts WHERE Id IN( @id0,@id1 ); with each value bound as the
                    // string given.
                    parameterNames[i] = "@id" + i;
                    var parameter = CreateParameter(sqlCommand, parameterNames[i]);
                    parameter.Value = ids[i];
                    sqlCommand.Parameters.Add(parameter);
                }

                sqlCommand.CommandText = string.Format(mDeleteSql, String.Join(",", parameterNames));

                sqlCommand.ExecuteNonQuery();

                transaction.Commit();
            }
        }

        /// <summary>
        /// Writes one contact as an update or an insert, choosing by whether a matching row exists;
        /// how a match is found depends on whether the connection's DataSource is "jobs".
        /// </summary>
        private void UpdateContact(DbConnection connection, Contact contact)
        {
            UpdateCommands(contact);

            DbCommand command;
            object result;

            if (connection.DataSource != "jobs")
            {
                command = CommandList["FindUnique"];
                command.Connection = connection;
                command.Parameters["@guid"].Value = contact.UniqueId;
                // Types the parameter as Guid so the UniqueId value is bound as a GUID for the
                // comparison.
                command.Parameters["@guid"].DbType = DbType.Guid;

                result = command.ExecuteScalar();
                // ExecuteScalar gives null when no row matches, so only a found Id, returned as a
                // long, takes the update path.
                if (result is long)
                {
                    //Found, update
                    command = CommandList["Update"];
                    // Replaces the contact's ItemId that UpdateCommands placed in @Id with the Id
                    // found by UniqueId; e.g. a contact with ItemId 5 whose UniqueId matches row
                    // 42 is written with WHERE Id=42.
                    command.Parameters["@Id"].Value = (long)result;
                    command.Connection = connection;

                    command.ExecuteNonQuery();
                }
                else
                {
                    // Not found, insert
                    command = CommandList["Insert"];
                    command.Connection = connection;

                    // On this path the returned Id is only checked for null and is not copied into
                    // contact.ItemId.
                    object insertResult = command.ExecuteScalar();

                    if (insertResult == null)
                    {
                        throw new TaldaVo.Common.Exceptions.DatabaseException(TaldaVo.Common.DataConnectionMode.Write, "Unable to insert contact into database", null);
                    }
                }
               
            }
            else
            {
                // Jobs DB
                if (contact.ItemId != DatabaseItem.InvalidId)
                {
                    // A contact with a valid ItemId is updated in place when that Id exists; one
                    // without a valid ItemId goes straight to insert. The Find command already
                    // holds contact.ItemId as @Id from UpdateCommands.
                    command = CommandList["Find"];
                    command.Connection = connection;

                    result = command.ExecuteScalar();
                    if (result != null)
                    {
                        command = CommandList["Update"];
                        command.Connection = connection;

                        command.ExecuteNonQuery();
                    }
                    else
                    {
                        // The INSERT does not supply Id, so the row receives a newly assigned Id
                        // rather than the ItemId the contact held.
                        command = CommandList["Insert"];
                        command.Connection = connection;

                        object insertResult = command.ExecuteScalar();

                        if (insertResult == null)
                        {
                            throw new TaldaVo.Common.Exceptions.DatabaseException(TaldaVo.Common.DataConnectionMode.Write, "Unable to insert contact into database", null);
                        }

                        // The contact's ItemId is replaced with the new row's Id; e.g. a contact
                        // with ItemId 12 and no row 12 ends up holding whatever Id the insert
                        // returned.
                        contact.ItemId = (long)insertResult;
                    }
                }
                else
                {
                    command = CommandList["Insert"];
                    command.Connection = connection;

                    result = command.ExecuteScalar();
                    if (result == null)
                    {
                        throw new TaldaVo.Common.Exceptions.DatabaseException(TaldaVo.Common.DataConnectionMode.Write, "Unable to insert contact into database", null);
                    }

                    // Storing the new Id lets later updates and deletes by ItemId reach this row.
                    contact.ItemId = (long)result;
                }
            }
        }
    }
}

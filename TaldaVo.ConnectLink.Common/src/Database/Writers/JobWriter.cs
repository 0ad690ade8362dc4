/*
 * Writes Job objects into a jobs database, either inserting new rows or updating existing ones,
 * and deletes job rows along with their linked contacts and addresses. The constructors store the
 * jobs and build every parameterized command once. UpdateCommands then loads one job's values into
 * the shared Update and Insert parameters before each write. Execute, ExecuteBase, ExecuteDelete
 * and ExecuteUnloadedDelete each open one transaction on the shared Connection, handle every
 * stored job inside it, and commit only at the end. WriteJobs picks insert or update depending on
 * the connection's DataSource, matching by UniqueId or by ItemId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.ConnectLink.Common.Database.Adapters;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.Database.Writers
{

    /// <summary>
    /// Writes jobs to jobs.db or *.ssj files
    /// </summary>
    public class JobWriter : DatabaseInteractionObject
    {
        #region Class/Objects/Enums

        /// <summary>
        /// List containing the jobs we are going to write to a database
        /// </summary>
        private readonly List<Job> mJobs;

        /// <summary>
        /// Format template for the delete statement, filled in at run time with the job ids,
        /// because the number of ids varies between calls.
        /// </summary>
        private string mDeleteSql = "";

        #endregion

        #region Constructor

        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="type">database type to write</param>
        /// <param name="job">List of job objects to write</param>
        /// <param name="connectionString">Connection string to the database</param>
        /// <param name="connection">An already opened database connection to use</param>
        public JobWriter(DatabaseType type, string connectionString, List<Job> job, DbConnection connection) : 
            base(type, connectionString, connection)
        {
            // An empty list is rejected the same way as a null one, so every write method always
            // has at least one job to work on.
            if (job == null || job.Count == 0) throw new ArgumentNullException();
            mJobs = job;
            CreateCommands();
        }

        /// <summary>
        /// Initializing constructor
        /// </summary>
        /// <param name="type">database type to write</param>
        /// <param name="job">Job object to write</param>
        /// <param name="connectionString">Connection string to the database</param>
        /// <param name="connection">An already opened database connection to use</param>
        public JobWriter(DatabaseType type, string connectionString, Job job, DbConnection connection) : 
            base(type, connectionString, connection)
        {
            if (job == null) throw new ArgumentNullException();
            // Wrapping the single job in a list lets all the Execute methods loop over mJobs the
            // same way for both constructors.
            mJobs = new List<Job> { job };
            CreateCommands();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds each command once and stores it in CommandList under a fixed key; later methods
        /// look up those keys, so renaming one here requires changing every lookup.
        /// </summary>
        private void CreateCommands()
        {
            //fields shared by the update and insert commands, in column order
            string[] jobFields =
            {
                "@UniqueId", "@FolderPath", "@Name", "@JobId", "@ReasonForCall", "@Description", "@PrivateNote",
                "@Source", "@Serial", "@Version", "@DefaultsSaved", "@StartTime", "@EndTime", "@LastModifiedTime",
                "@CustomerId", "@InspectorId", "@LocationId", "@MetaData"
            };

            // Update takes @Id first, then the shared fields. Id is both set and matched on @Id,
            // so it keeps its value unless the caller overwrites @Id before running the command.
            DbCommand update = CreateCommand();
            update.CommandText = "UPDATE Jobs SET Id=@Id, UniqueId=@UniqueId, FolderPath=@FolderPath, Name=@Name, JobId=@JobId, ReasonForCall=@ReasonForCall, Description=@Description, PrivateNote=@PrivateNote, Source=@Source, Serial=@Serial, Version=@Version, DefaultsSaved=@DefaultsSaved, StartTime=@StartTime, EndTime=@EndTime, LastModifiedTime=@LastModifiedTime, CustomerId=@CustomerId, InspectorId=@InspectorId, LocationId=@LocationId, MetaData=@MetaData WHERE Id=@Id;";
            update.Parameters.Add(CreateParameter(update, "@Id"));
            foreach (string field in jobFields)
            {
                update.Parameters.Add(CreateParameter(update, field));
            }
            CommandList.Add("Update", update);

            // Insert has no @Id because the database assigns the row id. The trailing SELECT
            // last_insert_rowid() makes ExecuteScalar return that new id.
            DbCommand insert = CreateCommand();
            insert.CommandText = "INSERT INTO Jobs (UniqueId, FolderPath, Name, JobId, ReasonForCall, Description, PrivateNote, Source, Serial, Version, DefaultsSaved, StartTime, EndTime, LastModifiedTime, CustomerId, InspectorId, LocationId, MetaData) VALUES (@UniqueId, @FolderPath, @Name, @JobId, @ReasonForCall, @Description, @PrivateNote, @Source, @Serial, @Version, @DefaultsSaved, @StartTime, @EndTime, @LastModifiedTime, @CustomerId, @InspectorId, @LocationId, @MetaData); SELECT last_insert_rowid() AS Id;";
            foreach (string field in jobFields)
            {
                insert.Parameters.Add(CreateParameter(insert, field));
            }
            CommandList.Add("Insert", insert);

            // The Delete command is given no text here; ExecuteDelete and ExecuteUnloadedDelete
            // build its text from mDeleteSql when they run.
            DbCommand delete = CreateCommand();
            mDeleteSql = "DELETE FROM Jobs WHERE Id IN( '{0}' );";
            CommandList.Add("Delete", delete);

            DbCommand find = CreateCommand();
            find.CommandText = "SELECT Id FROM Jobs WHERE Id = @Id";
            find.Parameters.Add(CreateParameter(find, "@Id"));
            CommandList.Add("Find", find);

            // FindUnique, FindContactId and FindLocationId match on globally unique ids, so
            // WriteJobs can turn a job's links into row ids in the target database.
            DbCommand findUnique = CreateCommand();
            findUnique.CommandText = "SELECT Id FROM Jobs WHERE UniqueId = @guid";
            findUnique.Parameters.Add(CreateParameter(findUnique, "@guid"));
            CommandList.Add("FindUnique", findUnique);

            DbCommand findContact = CreateCommand();
            findContact.CommandText = "SELECT Id FROM Contacts WHERE UniqueId = @guid";
            findContact.Parameters.Add(CreateParameter(findContact, "@guid"));
            CommandList.Add("FindContactId", findContact);

            DbCommand findLocation = CreateCommand();
            findLocation.CommandText = "SELECT Id FROM Addresses WHERE UniqueId = @guid";
            findLocation.Parameters.Add(CreateParameter(findLocation, "@guid"));
            CommandList.Add("FindLocationId", findLocation);
        }

        /// <summary>
        /// Copies one job's values into the Update, Insert and Find parameters together, so
        /// whichever command WriteJobs or WriteBase runs next sees the same job. It must be called
        /// before each job is written, because the parameters hold only the last job's values.
        /// </summary>
        private void UpdateCommands(Job job)
        {

            // Find and Update both key on job.ItemId; the sync branch of WriteJobs and WriteBase
            // later overwrite Update's @Id with an id looked up by other means.
            CommandList["Find"].Parameters["@Id"].Value = CommandList["Update"].Parameters["@Id"].Value = job.ItemId;

            CommandList["Update"].Parameters["@UniqueId"].Value = CommandList["Insert"].Parameters["@UniqueId"].Value = job.UniqueId;
            //UniqueId needs a specific DbType
            CommandList["Update"].Parameters["@UniqueId"].DbType = CommandList["Insert"].Parameters["@UniqueId"].DbType = DbType.Guid;

            CommandList["Update"].Parameters["@FolderPath"].Value = CommandList["Insert"].Parameters["@FolderPath"].Value = job.AbsoluteFolderPath;

            CommandList["Update"].Parameters["@Name"].Value = CommandList["Insert"].Parameters["@Name"].Value = job.JobName;

            CommandList["Update"].Parameters["@JobId"].Value = CommandList["Insert"].Parameters["@JobId"].Value = job.JobId;

            CommandList["Update"].Parameters["@ReasonForCall"].Value = CommandList["Insert"].Parameters["@ReasonForCall"].Value = job.ReasonForCall;

            CommandList["Update"].Parameters["@Description"].Value = CommandList["Insert"].Parameters["@Description"].Value = job.Description;

            CommandList["Update"].Parameters["@PrivateNote"].Value = CommandList["Insert"].Parameters["@PrivateNote"].Value = job.PrivateNote;

            CommandList["Update"].Parameters["@Source"].Value = CommandList["Insert"].Parameters["@Source"].Value = job.Source;

            CommandList["Update"].Parameters["@Serial"].Value = CommandList["Insert"].Parameters["@Serial"].Value = job.Serial;

            CommandList["Update"].Parameters["@Version"].Value = CommandList["Insert"].Parameters["@Version"].Value = job.Version;

            // Convert.ToByte turns the bool into 1 for true and 0 for false.
            CommandList["Update"].Parameters["@DefaultsSaved"].Value = CommandList["Insert"].Parameters["@DefaultsSaved"].Value = Convert.ToByte(job.DefaultsSaved);

            CommandList["Update"].Parameters["@StartTime"].Value = CommandList["Insert"].Parameters["@StartTime"].Value = job.StartTime;

            CommandList["Update"].Parameters["@EndTime"].Value = CommandList["Insert"].Parameters["@EndTime"].Value = job.EndTime;

            CommandList["Update"].Parameters["@LastModifiedTime"].Value = CommandList["Insert"].Parameters["@LastModifiedTime"].Value = job.LastModifiedTime;

            // Customer, Inspector and Location are dereferenced here, so each must be non-null on
            // every job or a NullReferenceException is raised.
            CommandList["Update"].Parameters["@CustomerId"].Value = CommandList["Insert"].Parameters["@CustomerId"].Value = job.Customer.ItemId;

            CommandList["Update"].Parameters["@InspectorId"].Value = CommandList["Insert"].Parameters["@InspectorId"].Value = job.Inspector.ItemId;

            CommandList["Update"].Parameters["@LocationId"].Value = CommandList["Insert"].Parameters["@LocationId"].Value = job.Location.ItemId;

            CommandList["Update"].Parameters["@MetaData"].Value = CommandList["Insert"].Parameters["@MetaData"].Value = job.MetaData;
        }

        /// <summary>
        /// Executes the SQL INSERT and UPDATE statements on the database for the current params
        /// </summary>
        public void Execute()
        {
            DbConnection connection = Connection;

            // All jobs are written in one transaction. If any write throws, Commit is skipped, the
            // transaction is disposed without being committed, and no job from this batch is kept.
            using (DbTransaction transaction = connection.BeginTransaction())
            {
                foreach (var job in mJobs)
                {
                    WriteJobs(connection, job);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Execute inserting the unsynced jobs basic information to base.db
        /// </summary>
        public void ExecuteBase()
        {
            DbConnection connection = Connection;

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                foreach (Job item in mJobs)
                {
                    WriteBase(connection, item);
                }
                transaction.Commit();
            }
        }

        public void ExecuteDelete()
        {
            DbConnection connection = Connection;

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                DbCommand command = CommandList["Delete"];
                command.Connection = connection;
                // Ids equal to DatabaseItem.InvalidId are dropped, so jobs that were never stored
                // add no term to the IN list.
                string[] itemIds = mJobs.Select(i => i.ItemId).Where(i => i != DatabaseItem.InvalidId).Select(i => i.ToString()).ToArray();
                // Joining with "','" inside the quoted template turns ids 5 and 9 into IN( '5','9'
                // ); with no valid ids the list becomes IN( '' ).
                command.CommandText = string.Format(mDeleteSql, string.Join("','", itemIds));
                command.ExecuteNonQuery();
                transaction.Commit();
            }
        }

        public void ExecuteUnloadedDelete()
        {
            DbConnection connection = Connection;

            // Contacts, addresses and jobs are all deleted inside this one transaction, so either
            // all of them are removed or none are.
            using (DbTransaction transaction = connection.BeginTransaction())
            {
                //delete Contacts and Addresses that are not associated with a Job, cycle through all the jobs
                var contactIds = new List<string>();
                // Collects address ids from two sources: the jobs' LocationId values and the
                // addresses owned by the contacts found below.
                var addressIds = new List<string>();
                //instantiate adapters and writers to check and delete unused Contacts and Addresses
                var contactAdapter = new ContactAdapter(DatabaseType.SqliteClient, ConnectionString, Connection, false);
                // Passing false makes the address adapter read LocationId from the Jobs table
                // rather than from Segments. All four helpers share this connection, so their work
                // falls inside the open transaction.
                var addressAdapter = new AddressesAdapter(DatabaseType.SqliteClient, ConnectionString, Connection, false);
                var addressWriter = new AddressesWriter(DatabaseType.SqliteClient, ConnectionString, Connection);
                var contactWriter = new ContactWriter(DatabaseType.SqliteClient, ConnectionString, Connection);

                DbCommand command = CommandList["Delete"];
                command.Connection = connection;
                var itemIds = mJobs.Select(i => i.ItemId).Where(i => i != DatabaseItem.InvalidId).Select(i => i.ToString()).ToArray();

                // These lookups read the Jobs rows, so they must run before the job rows are
                // deleted further down.
                contactIds.AddRange(contactAdapter.GetUnloadedContacts(itemIds));
                addressIds.AddRange(addressAdapter.GetUnloadedAddresses(itemIds));
                // The contact ids must already be gathered, because this step looks up the
                // addresses whose ContactId is one of them.
                addressIds.AddRange(addressAdapter.GetUnloadedContactAddresses(contactIds.ToArray()));

                // Addresses are deleted before contacts, and both are deleted before the jobs that
                // reference them.
                addressWriter.ExecuteDeleteById(addressIds);
                contactWriter.ExecuteDeleteById(contactIds);

                command.CommandText = string.Format(mDeleteSql, string.Join("','", itemIds));
                command.ExecuteNonQuery();
                transaction.Commit();

                // The helper adapters and writers are disposed only after the commit has finished.
                contactAdapter.Dispose();
                addressAdapter.Dispose();
                addressWriter.Dispose();
                contactWriter.Dispose();
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Executes commands to write jobs to the database
        /// </summary>
        /// <param name="connection">Database connection to write jobs to</param>
        /// <param name="job">Job to write to the database</param>
        private void WriteJobs(DbConnection connection, Job job)
        {
            // Loads this job into the shared parameters before either branch chooses a command.
            UpdateCommands(job);

            //are we sqlite? (sqlite is a shared 'syncing' database)
            if (connection.DataSource != "jobs")
            {
                //find our job using its globally unique id
                DbCommand searchCommand = CommandList["FindUnique"];
                searchCommand.Parameters["@guid"].Value = job.UniqueId;
                // The DbType is set to Guid after the value so the provider binds it as a GUID;
                // the same pattern is used for every guid parameter here.
                searchCommand.Parameters["@guid"].DbType = DbType.Guid;                
                searchCommand.Connection = connection;

                //execute our search and get the job id
                object itemId = searchCommand.ExecuteScalar();

                //check to see if the item is already in the database                
                if (itemId is long)
                {
                    //If the found values come out null we shouldn't throw and instead use long.MinValue as the value
                    DbCommand findCommand = CommandList["FindContactId"];
                    findCommand.Connection = connection;
                    findCommand.Parameters["@guid"].Value = job.Customer.UniqueId;
                    findCommand.Parameters["@guid"].DbType = DbType.Guid;
                    object customerId = findCommand.ExecuteScalar();
                    // When the customer's UniqueId is not found, long.MinValue is stored instead
                    // of throwing. Inspector and location below use the same fallback.
                    if (!(customerId is long)) customerId = long.MinValue;

                    // FindContactId is reused for the inspector. Its @guid is overwritten with the
                    // inspector's UniqueId, so the customer lookup must finish first.
                    findCommand = CommandList["FindContactId"];
                    findCommand.Connection = connection;
                    findCommand.Parameters["@guid"].Value = job.Inspector.UniqueId;
                    findCommand.Parameters["@guid"].DbType = DbType.Guid;
                    object inspectorId = findCommand.ExecuteScalar();
                    if (!(inspectorId is long)) inspectorId = long.MinValue;

                    findCommand = CommandList["FindLocationId"];
                    findCommand.Connection = connection;
                    findCommand.Parameters["@guid"].Value = job.Location.UniqueId;
                    findCommand.Parameters["@guid"].DbType = DbType.Guid;
                    object locationId = findCommand.ExecuteScalar();
                    if (!(locationId is long)) locationId = long.MinValue;

                    //job is already in database, so we need to update it
                    DbCommand updateCommand = CommandList["Update"];
                    // These overwrite the ItemId-based values set by UpdateCommands with ids
                    // resolved in this database. The Insert path below keeps the ItemId values
                    // from UpdateCommands.
                    updateCommand.Parameters["@CustomerId"].Value = (long) customerId;
                    updateCommand.Parameters["@InspectorId"].Value = (long) inspectorId;
                    updateCommand.Parameters["@LocationId"].Value = (long) locationId;

                    // @Id is set to the row found by UniqueId, so the update hits that row even
                    // when job.ItemId comes from another database.
                    updateCommand.Parameters["@Id"].Value = (long) itemId;
                    updateCommand.Connection = connection;
                    updateCommand.ExecuteNonQuery();
                }
                else
                {
                    //job is not in database, so we need to insert it
                    DbCommand insertCommand = CommandList["Insert"];
                    insertCommand.Connection = connection;

                    // In this branch the returned id is only checked for null; job.ItemId is not
                    // changed.
                    itemId = insertCommand.ExecuteScalar();

                    if (itemId == null)
                    {
                        throw new DatabaseException(DataConnectionMode.Write, "Unable to find a record");
                    }
                }

            }
            else
            {
                // A job with a valid ItemId may already exist in this database, so it is looked up
                // by that id before choosing between update and insert.
                if (job.ItemId != DatabaseItem.InvalidId)
                {
                    //find our job using its unique id
                    DbCommand findCommand = CommandList["Find"];
                    findCommand.Connection = connection;

                    //if the find command executed successfully then we need to update (the job exists already we don't need to create it)
                    if (findCommand.ExecuteScalar() != null)
                    {
                        DbCommand updateCommand = CommandList["Update"];
                        updateCommand.Connection = connection;
                        updateCommand.ExecuteNonQuery();
                    }
                    //if the command did not work then we should try to insert it 
                    else
                    {
                        DbCommand insertCommand = CommandList["Insert"];
                        insertCommand.Connection = connection;

                        object itemId = insertCommand.ExecuteScalar();
                        if (itemId == null)
                        {
                            throw new DatabaseException(DataConnectionMode.Write, "Unable to insert Job into database");
                        }
                        // The cast expects the provider to return last_insert_rowid as a long; the
                        // new id is stored back on the job so later writes update this row.
                        job.ItemId = (long) itemId;
                    }
                }
                else //the job is new so we can just straight insert it without doing extra checks
                {
                    DbCommand insertCommand = CommandList["Insert"];
                    insertCommand.Connection = connection;

                    object itemId = insertCommand.ExecuteScalar();

                    if (itemId == null)
                    {
                        throw new DatabaseException(DataConnectionMode.Write, "Unable to insert Job into database");
                    }

                    job.ItemId = (long) itemId;
                }
            }
        }
        /// <summary>
        /// Updates the row returned by an unfiltered SELECT Id FROM Jobs, which is the first row
        /// ExecuteScalar reads, with this job's values. When the table is empty the result is null
        /// and nothing is written.
        /// </summary>
        private void WriteBase(DbConnection connection, Job job)
        {
            DbCommand findCommand = CreateCommand();
            findCommand.CommandText = "SELECT Id FROM Jobs";
            findCommand.Connection = connection;
            object itemId = findCommand.ExecuteScalar();
            if (itemId is long)
            {
                DbCommand updateCommand = CommandList["Update"];
                // UpdateCommands runs before @Id is set below, because it also writes @Id and
                // would otherwise replace the id that was looked up.
                UpdateCommands(job);

                updateCommand.Parameters["@Id"].Value = (long) itemId;
                updateCommand.Connection = connection;
                updateCommand.ExecuteNonQuery();
            }
        }

        #endregion
    }
}

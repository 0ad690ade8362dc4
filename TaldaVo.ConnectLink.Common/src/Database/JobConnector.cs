using System;


using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.ConnectLink.Common.Database.Adapters;
using TaldaVo.ConnectLink.Common.Database.Writers;
using TaldaVo.ConnectLink.Common.Jobs;


namespace TaldaVo.ConnectLink.Common.Database
{
    /// <summary>
    /// Encapsulates access to the Database.
    /// </summary>
    public class JobConnector
    {
        #region Properties

        /// <summary>
        /// Gets the file name of the Database.
        /// </summary>
        public string DatabaseFileName
        {
            get { return mDatabase; }
        }

        /// <summary>
        /// Gets the connection string used to connect to the Database.
        /// </summary>
        public string ConnectionString
        {
            get { return mConnectionString; }
        }

        /// <summary>
        /// Gets the Database version.
        /// </summary>
        public static long DatabaseVersion
        {
            // This is the schema version the code targets; the upgrade in InitializeDatabase runs
            // the scripts up to this number.
            get { return 2; }
        }

        /// <summary>
        /// Gets the Database version post load.
        /// </summary>
        public long DatabaseLastVersion
        {
            // This returns the version read from the file before any upgrade, not the version
            // after the scripts run.
            get { return mLastVersion; }
        }

        #endregion

        #region Fields

        private string mDatabase = "";
        private string mConnectionString = "";

        private long mLastVersion;

        /// <summary>
        /// Connection errors.
        /// </summary>
        public List<Exception> Errors = new List<Exception>();

        #endregion

        #region Constructors / Initializers

        #region Public

        /// <summary>
        /// Creates a new instance of the JobConnector class.
        /// </summary>
        /// <param name="databaseFile">The Database file name.</param>
        /// <param name="failIfMissing">Fail the database connection if the data source doesn't exist.</param>
        public JobConnector(String databaseFile)
            : this(databaseFile, false)
        {
        }

        public JobConnector(String databaseFile, bool failIfMissing)
        {
            InitializeDatabase(databaseFile, failIfMissing, false);
        }

        /// <summary>
        /// Creates a new instance of the JobConnector class.
        /// </summary>
        /// <param name="databaseFile">The Database file name.</param>
        /// <param name="failIfMissing">Fail the database connection if the data source doesn't exist.</param>
        /// <param name="isWorkspace">Whether it is a Rapid Report's private workspace.</param>
        public JobConnector(String databaseFile, bool failIfMissing, bool isWorkspace)
        {
            InitializeDatabase(databaseFile, failIfMissing, isWorkspace);
        }

        #endregion

        #region Private

        /// <summary>
        /// Initializes and sets up the Database for communication.
        /// </summary>
        /// <param name="databaseFile">The Database file name.</param>
        /// <param name="failIfMissing">Fail the connection if the data source doesn't exist.</param>
        /// <param name="isWorkspace">Whether it is a Rapid Report's private workspace.</param>
        private void InitializeDatabase(String databaseFile, bool failIfMissing, bool isWorkspace)
        {
            //Set up our connection info.
            mDatabase = databaseFile;
            // failIfMissing is written with bool.ToString, so it appears as "True" or "False" in
            // the connection string.
            mConnectionString = string.Format("data source=\"{0}\";failifmissing={1}",
                                              mDatabase, failIfMissing);

            //Get our version...
            using (var databaseVersionAdapter = new DatabaseVersionAdapter(DatabaseType.SqliteClient, ConnectionString))
            {
                // The version is read before any upgrade; mLastVersion keeps this value for the
                // connector's lifetime and later methods gate their SQL on it.
                mLastVersion = databaseVersionAdapter.GetLatestVersion();
                // A file newer than this code is left as it is, with no upgrade, no backup and no
                // job resave.
                if (mLastVersion > DatabaseVersion)
                {
                    //We can't do anything with a DB from a future version...
                    return;
                }
                if (mLastVersion == DatabaseVersion)
                {
                    //We're at the version we expect...
                    return;
                }
                // This check comes after the equality tests, so only negative versions reach it; a
                // version of 0 falls through and is upgraded from the first script.
                if (mLastVersion < 0)
                {
                    //Well.... crud.
                    throw new DatabaseIntegrityException("Version number invalid", null);
                }
            }

            //If we're here, things need to be updated. First, find the scripts directory...
            string scriptsPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "Scripts";
            // The Scripts folder beside the assembly is tried first, then the one under the
            // current working directory; the upgrade needs one of them to exist.
            if (!Directory.Exists(scriptsPath))
            {
                scriptsPath = Path.Combine(Directory.GetCurrentDirectory(), "Scripts");
                if (!Directory.Exists(scriptsPath))
                {
                    //Fail...
                    throw new Exception("No path for database creation scripts.");
                }
            }

            var logger = new ClassLogger(LoggingLibrary.SqliteDatabaseConnection, "SqliteDatabaseConnection");

            //Back up the SQLite file, for safety.
            if (mLastVersion != 0)
            {
                string message = "Database not current. Version: " + mLastVersion + ". Backing up old DB";
                logger.CreateLogEntry(ErrorSeverity.Information, "CheckDatabase", message, message);

                try
                {
                    if (isWorkspace)
                    {
                        string backupFile = DatabaseFileName + string.Format(".backup");
                        File.Copy(DatabaseFileName, backupFile, true);
                    }
                    else
                    {
                        string backupFile = DatabaseFileName + string.Format("_{0}.backup", mLastVersion);
                        File.Copy(DatabaseFileName, backupFile, true);
                    }
                }
                catch (Exception ex)
                {
                    logger.CreateLogEntry(ErrorSeverity.Critical, "InitializeDatabase", ex.ToString(), "Error backing up database");
                    // A failed backup returns with the file left at its old version and no scripts
                    // run, so the connector works against the old schema and mLastVersion still
                    // holds the old number.
                    return;
                }
            }

            //Update the database structure.
            var updateText = new StringBuilder();
            try
            {
                // The scripts run one per version step, in ascending order, starting at the
                // version after the stored one. For example, stored version 1 with DatabaseVersion
                // 2 runs only JobConnector2.sql.
                for (long i = mLastVersion + 1; i <= DatabaseVersion; i++)
                {
                    string filename = string.Format("JobConnector{0}.sql", i);
                    string filepath = Path.Combine(scriptsPath, filename);
                    // A missing script file throws here, and the catch below turns it into a
                    // DatabaseIntegrityException.
                    string sqlText = File.ReadAllText(filepath, Encoding.UTF8);
                    // Each script runs on its own executer. A failure part way leaves the earlier
                    // scripts applied, and updateText records which ones finished for the error
                    // message.
                    using (var sqlSystem = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, sqlText))
                    {
                        int result = sqlSystem.Execute();
                        updateText.AppendFormat("Executed Update #{0}. {1} Row(s) affected.\r\n", i, result);
                    }
                }
            }
            catch (Exception ex)
            {
                string message = string.Format("Database Update Failed. Start Version: {0}. CurrentVersion: {1}.\r\n{2}\r\n{3}", mLastVersion, DatabaseVersion, updateText, ex.Message);
                throw new DatabaseIntegrityException(message, ex);
            }

            string logText = string.Format("Database Update Succeeded. Start Version: {0}. CurrentVersion: {1}.\r\n{2}", mLastVersion, DatabaseVersion, updateText);
            logger.CreateLogEntry(ErrorSeverity.Information, "CheckDatabase", logText, "");

            // After the schema changes, every job is loaded and written back so that its rows
            // match the new structure.
            var jobs = GetJobs();
            SaveJobs(jobs);

            //Update the mini databases.
            foreach (var job in jobs)
                SaveJobsMiniDb(job);
        }

        #endregion

        #endregion

        #region Methods

        #region Write and Read

        /// <summary>
        /// Gets all Jobs in the connected Database ordered by their most recent access.
        /// </summary>
        /// <returns>List of all Jobs.</returns>
        public List<Job> GetJobs()
        {
            using (var xref = new JobAdapter(DatabaseType.SqliteClient, ConnectionString))
            {
                xref.Execute();
                return xref.GetJobs();
            }
        }

        /// <summary>
        /// Returns the given Job from the given Database based on the its id
        /// </summary>
        /// <param name="jobId">The id of the job</param>
        /// <returns>Job</returns>
        public Job GetJob(long jobId)
        {
            using (var xref = new JobAdapter(DatabaseType.SqliteClient, ConnectionString, jobId))
            {
                xref.Execute();
                var tempJob = xref.GetJobs();
                // The adapter is filtered by id, so at most the first match is returned; an
                // unknown id gives null.
                return tempJob.Count > 0 ? tempJob[0] : null;
            }
        }

        /// <summary>
        /// Gets all Jobs in the connected Database that would need to be displayed in the client's view
        /// </summary>
        /// <returns>List of all Jobs in the Database.</returns>
        public List<Job> GetViewJobs()
        {
            using (var xref = new JobViewAdapter(DatabaseType.SqliteClient, ConnectionString))
            {
                xref.Execute();
                return xref.GetJobs();
            }
        }


        /// <summary>
        /// Saves the given Jobs into the Database.
        /// Performs integrity checks and updates lookups as needed.
        /// Since this applies to all inspections/IR's use this version of saving over
        /// saving jobs when performing a navigation save.
        /// </summary>
        /// <param name="job">The job.</param>
        public void SaveJobsMiniDb(Job job)
        {
            // A null job is ignored and nothing is written.
            if (job == null)
            {
                return;
            }

            using (var rse = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, null))
            {
                // The save runs inside one transaction on the executer's connection, so every
                // writer shares that connection.
                rse.ExecuteTransactionalAction(
                        () =>
                        {
                            SaveJobs(new List<Job>() { job }, rse.Connection);
                        });
            }
        }

        public void SaveJobsMiniDbBlocking(Job job)
        {
            if (job == null)
            {
                return;
            }

            // mLastVersion holds the version read when the connector was built, and it is not
            // changed by the upgrade, so this branch follows the file's stored version at load
            // time rather than DatabaseVersion.
            if (mLastVersion >= 4)
            {
                //These are more system settings that really don't mean anything until app save
                //block any automatic triggers the integrity checks may cause
                using (var rse = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, "INSERT INTO TriggerBlock (Flag) VALUES(1)"))
                {
                    // The TriggerBlock insert runs as the query of this executer, ahead of the
                    // save, so the row exists while SaveJobs writes and triggers that check it
                    // stay quiet during the save.
                    rse.ExecuteQueryWithTransactionalAction(
                        () =>
                        {
                            SaveJobs(new List<Job>() { job }, rse.Connection);
                        });
                }

                // This clears every TriggerBlock row on a separate executer after the save call
                // returns, so it removes any other block rows as well, not only the one inserted
                // above.
                using (var rse = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, "DELETE FROM TriggerBlock"))
                {
                    rse.Execute();
                }
            }
            else
            {
                using (var rse = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, null))
                {
                    rse.ExecuteTransactionalAction(
                            () =>
                            {
                                SaveJobs(new List<Job>() { job }, rse.Connection);
                            });
                }
            }
        }

        /// <summary>
        /// Saves the given Jobs into the Database.
        /// Performs integrity checks and updates lookups as needed.
        /// </summary>
        /// <param name="jobs">List of Jobs to save.</param>
        public void SaveJobs(List<Job> jobs)
        {
            // A null or empty list returns before any connection is opened.
            if (jobs == null || jobs.Count == 0)
                return;

            using (var rse = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, null))
            {
                rse.ExecuteTransactionalAction(
                        () =>
                        {
                            SaveJobs(jobs, rse.Connection);
                        });
            }
        }

        public void SaveJobMiniBase(Job job)
        {
            if (job == null)
            {
                return;
            }

            using (var rse = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, null))
            {
                rse.ExecuteTransactionalAction(
                        () =>
                        {
                            SaveJobBase(job, rse.Connection);
                        });
            }
        }

        public void SaveJobMiniBaseBlocking(Job job)
        {
            if (job == null)
            {
                return;
            }

            if (mLastVersion >= 4)
            {
                //These are more system settings that really don't mean anything until app save
                //block any automatic triggers the integrity checks may cause
                using (var rse = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, "INSERT INTO TriggerBlock (Flag) VALUES(1)"))
                {
                    rse.ExecuteQueryWithTransactionalAction(
                        () =>
                        {
                            SaveJobBase(job, rse.Connection);
                        });
                }

                // This clears every TriggerBlock row on a separate executer after the save call
                // returns, for every version that reaches this branch.
                using (var rse = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, "DELETE FROM TriggerBlock"))
                {
                    rse.Execute();
                }
            }
            else
            {
                using (var rse = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, null))
                {
                    rse.ExecuteTransactionalAction(
                            () =>
                            {
                                SaveJobBase(job, rse.Connection);
                            });
                }
            }
        }

        public void SaveJobsBase(List<Job> jobs)
        {
            if (jobs == null || jobs.Count == 0)
                return;

            using (var rse = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, null))
            {
                rse.ExecuteTransactionalAction(
                    () =>
                        {
                            SaveJobsBase(jobs, rse.Connection);
                        });
            }
        }

        /// <summary>
        /// Removes the specified jobs from the Database File.
        /// </summary>
        /// <param name="jobs">List of Jobs to remove</param>
        public void RemoveBookmarks(List<Bookmark> bookmarks)
        {
            if (bookmarks == null || bookmarks.Count == 0)
                return;

            using (var rse = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, null))
            {
                rse.ExecuteTransactionalAction(() => RemoveBookmarks(bookmarks, rse.Connection));
            }
        }

        public void RemoveUnloadedSegments(List<Segment> segments)
        {
            if (segments == null || segments.Count == 0)
                return;

            using (var rse = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, null))
            {
                rse.ExecuteTransactionalAction(() => RemoveUnloadedSegments(segments, rse.Connection));
            }
        }

        public void RemoveJobs(List<Job> jobs)
        {
            if (jobs == null || jobs.Count == 0)
                return;

            using (var rse = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, null))
            {
                rse.ExecuteTransactionalAction(
                        () =>
                        {
                            RemoveJobs(jobs, rse.Connection);
                        });
            }
        }

        #endregion

        #region Transactional Helpers

        /// <summary>
        /// Saves the given Jobs into the Database (as part of a transaction).
        /// Performs integrity checks and updates lookups as needed.
        /// </summary>
        /// <param name="jobs">List of Jobs to save.</param>
        /// <param name="connection">DbConnect to execute data retrieval.</param>
        private void SaveJobs(List<Job> jobs, DbConnection connection)
        {
            if (jobs.Count == 0)
                return;

            var contacts = new List<Contact>();
            var addresses = new List<Address>();
            var segments = new List<Segment>();
            var bookmarks = new List<Bookmark>();

            // The shared contacts and addresses are collected from each job and from each of its
            // segments and Rapid Reports, so they can be written before the rows that refer to
            // them.
            foreach (var job in jobs)
            {
                contacts.Add(job.Customer);
                contacts.Add(job.Inspector);
                addresses.Add(job.Location);
                foreach (var segment in job.Segments)
                {
                    contacts.Add(segment.Customer);
                    contacts.Add(segment.Inspector);
                    addresses.Add(segment.Location);

                }
                foreach (var segment in job.RapidReports)
                {
                    contacts.Add(segment.Customer);
                    contacts.Add(segment.Inspector);
                    addresses.Add(segment.Location);

                }
            }

            //Handle the subsets...
            if (contacts.Count > 0)
                SaveJobContact(contacts, connection);

            if (addresses.Count > 0)
                SaveJobAddress(addresses, connection);

            //Let's get the Main Jobs in there first...
            SaveJob(jobs, connection);

            //Save the segments...
            foreach (var job in jobs)
            {
                segments.AddRange(job.Segments);
                segments.AddRange(job.RapidReports);
                // Bookmarks come from job.AllBookmarks and also from each Rapid Report's own
                // Bookmarks list.
                bookmarks.AddRange(job.AllBookmarks);

                foreach (var segment in job.RapidReports)
                {
                    bookmarks.AddRange(segment.Bookmarks);
                }
            }
            SaveJobSegments(segments, connection);

            //Save the bookmarks...
            SaveBookmarks(bookmarks, connection);
        }

        /// <summary>
        /// This writes only the job rows. It does not save contacts, addresses, segments or
        /// bookmarks.
        /// </summary>
        private void SaveJobsBase(List<Job> jobs, DbConnection connection)
        {
            SaveJob(jobs, connection);
        }

        private void RemoveJobs(List<Job> jobs, DbConnection connection)
        {
            if (jobs.Count == 0)
                return;

            var segments = new List<Segment>();

            foreach (var job in jobs)
            {
                segments.AddRange(job.Segments);
                segments.AddRange(job.RapidReports);
            }
            // Segments are removed before their jobs, so child rows go first.
            if (segments.Count > 0)
                RemoveUnloadedSegments(segments, connection);

            RemoveUnloadedJobs(jobs, connection);
        }

        /// <summary>
        /// Saves the Job(s) into the Database (as part of a transaction).
        /// </summary>
        /// <param name="jobs">List of Jobs to Save</param>
        /// <param name="connection">DbConnect to execute data retrieval.</param>
        private void SaveJob(List<Job> jobs, DbConnection connection)
        {
            //Ok - we're going to actually save the item now...
            using (var system = new JobWriter(DatabaseType.SqliteClient, ConnectionString, jobs, connection))
            {
                system.Execute();
            }
        }

        /// <summary>
        /// Saves the Job(s) into the Database (as part of a transaction).
        /// </summary>
        /// <param name="job">Job to Save</param>
        /// <param name="connection">DbConnect to execute data retrieval.</param>
        private void SaveJobBase(Job job, DbConnection connection)
        {
            //Ok - we're going to actually save the item now...
            using (var system = new JobWriter(DatabaseType.SqliteClient, ConnectionString, job, connection))
            {
                system.ExecuteBase();
            }
        }

        /// <summary>
        /// Saves the JobSegment(s) into the Database.
        /// </summary>
        /// <param name="segments">List of JobSegments to save</param>
        /// <param name="connection">The connection.</param>
        public void SaveJobSegments(List<Segment> segments, DbConnection connection)
        {
            // An empty list returns without creating a writer. These public helpers expect a
            // non-null list.
            if (segments.Count == 0)
                return;

            //Ok - we're going to actually save the segment now...
            using (var system = new JobSegmentWriter(DatabaseType.SqliteClient, ConnectionString, segments, connection))
            {
                system.Execute();
            }
        }

        /// <summary>
        /// Removes the specified segments from the Database File.
        /// </summary>
        /// <param name="segments">List of Segments to remove.</param>
        /// <param name="connection">Current connection to execute on</param>
        public void RemoveSegments(List<Segment> segments, DbConnection connection)
        {
            if (segments.Count == 0)
                return;

            //These are more system settings that really don't mean anything until app save
            //block the triggers...
            if (mLastVersion > 3 && mLastVersion < 6) BlockTriggers();

            using (var system = new JobSegmentWriter(DatabaseType.SqliteClient, ConnectionString, segments, connection))
            {
                // If the delete throws, the release below does not run, and the TriggerBlock row
                // stays in place.
                system.ExecuteDelete();
            }

            //release block
            if (mLastVersion > 3 && mLastVersion < 6) EnableTriggers();
        }

        /// <summary>
        /// Removes the specified segments from the Database File.
        /// </summary>
        /// <param name="segments">List of Segments to remove.</param>
        /// <param name="connection">Current connection to execute on</param>
        public void RemoveUnloadedSegments(List<Segment> segments, DbConnection connection)
        {
            if (segments.Count == 0)
                return;

            //These are more system settings that really don't mean anything until app save
            //block the triggers...
            if (mLastVersion > 3 && mLastVersion < 6) BlockTriggers();

            using (var system = new JobSegmentWriter(DatabaseType.SqliteClient, ConnectionString, segments, connection))
            {
                system.ExecuteUnloadedDelete();
            }

            //release block
            if (mLastVersion > 3 && mLastVersion < 6) EnableTriggers();
        }

        public void RemoveUnloadedJobs(List<Job> jobs, DbConnection connection)
        {
            if (jobs.Count == 0)
                return;

            //These are more system settings that really don't mean anything until app save
            //block the triggers...
            if (mLastVersion > 3 && mLastVersion < 6) BlockTriggers();

            using (var system = new JobWriter(DatabaseType.SqliteClient, ConnectionString, jobs, connection))
            {
                system.ExecuteUnloadedDelete();
            }

            //release block
            if (mLastVersion > 3 && mLastVersion < 6) EnableTriggers();
        }

        public void SaveBookmarks(List<Bookmark> bookmarks, DbConnection connection)
        {
            if (bookmarks.Count == 0)
                return;

            using (var system = new JobBookmarkWriter(DatabaseType.SqliteClient, ConnectionString, bookmarks, connection))
            {
                system.Execute();
            }
        }

        public void RemoveBookmarks(List<Bookmark> bookmarks, DbConnection connection)
        {
            if (bookmarks.Count == 0)
                return;

            //These are more system settings that really don't mean anything until app save
            //block the triggers...
            if (mLastVersion > 3 && mLastVersion < 6) BlockTriggers();

            using (var system = new JobBookmarkWriter(DatabaseType.SqliteClient, ConnectionString, bookmarks, connection))
            {
                system.ExecuteDelete();
            }

            //release block
            if (mLastVersion > 3 && mLastVersion < 6) EnableTriggers();
        }

        /// <summary>
        /// Saves the JobAddress(s) into the Database.
        /// </summary>
        /// <param name="addresses">List of JobAddress to save</param>
        /// <param name="connection">The connection.</param>
        public void SaveJobAddress(List<Address> addresses, DbConnection connection)
        {
            if (addresses.Count == 0)
                return;

            //Ok - we're going to actually save the address now...
            using (var system = new AddressesWriter(DatabaseType.SqliteClient, ConnectionString, addresses, connection))
            {
                system.Execute();
            }
        }

        /// <summary>
        /// Removes the specified addresses from the Database File.
        /// </summary>
        /// <param name="addresses">List of Addresses to remove.</param>
        /// <param name="connection">Current connection to execute on</param>
        public void RemoveJobAddress(List<Address> addresses, DbConnection connection)
        {
            if (addresses.Count == 0)
                return;

            using (var system = new AddressesWriter(DatabaseType.SqliteClient, ConnectionString, addresses, connection))
            {
                system.ExecuteDelete();
            }
        }

        /// <summary>
        /// Saves the JobContact(s) into the Database.
        /// </summary>
        /// <param name="contacts">List of JobContact to save</param>
        /// <param name="connection">The connection.</param> 
        public void SaveJobContact(List<Contact> contacts, DbConnection connection)
        {
            if (contacts == null || contacts.Count == 0)
                return;

            //Ok - we're going to actually save the contact now...
            using (var contact = new ContactWriter(DatabaseType.SqliteClient, ConnectionString, contacts, connection))
            {
                contact.Execute();
            }

            //Since the contact addresses have ItemIds and UniqueIds along with non-customer record specific data,
            //they must be handled in here.
            var contactAddresses = new List<Address>(contacts.Count);
            foreach (Contact contact in contacts)
            {
                //Successfully saving the contact should have set the user id to the db id.
                contact.Address.ContactId = contact.ItemId;
                contact.Address.ContactUniqueId = contact.UniqueId;
                contactAddresses.Add(contact.Address);
                contact.BusinessAddress.ContactId = contact.ItemId;
                contact.BusinessAddress.ContactUniqueId = contact.UniqueId;
                contactAddresses.Add(contact.BusinessAddress);
                contact.BillingAddress.ContactId = contact.ItemId;
                contact.BillingAddress.ContactUniqueId = contact.UniqueId;
                contactAddresses.Add(contact.BillingAddress);
                contact.OtherAddress.ContactId = contact.ItemId;
                contact.OtherAddress.ContactUniqueId = contact.UniqueId;
                contactAddresses.Add(contact.OtherAddress);
            }

            // The contact addresses are written in a second writer pass on the same connection,
            // after all contacts have their ids.
            using (var system = new AddressesWriter(DatabaseType.SqliteClient, ConnectionString, contactAddresses, connection))
            {
                system.Execute();
            }
        }

        public void RemoveJobContact(List<Contact> contacts, DbConnection connection)
        {
            //Ok - we're going to actually remove the contact now...
            using (var system = new ContactWriter(DatabaseType.SqliteClient, ConnectionString, contacts, connection))
            {
                system.ExecuteDelete();
            }

            //obviously delete the addresses too
            var addresses = contacts.Select(contact => contact.Address).ToList();
            using (var system = new AddressesWriter(DatabaseType.SqliteClient, ConnectionString, addresses, connection))
            {
                system.ExecuteDelete();
            }
        }

        /// <summary>
        /// Get all Inspections from the 'JobHistory' view.
        /// </summary>
        /// <returns>The flat Job(s).</returns>
        public List<JobHistory> GetJobHistory()
        {
            var jobs = new List<JobHistory>();
            //Command only works with DB Version 3 or later
            if (mLastVersion >= 3)
            {
                using (var xref = new JobHistoryAdapter(DatabaseType.SqliteClient, ConnectionString))
                {
                    jobs = xref.GetJobHistory();
                }
            }

            return jobs;
        }

        /// <summary>
        /// Activates the update locking functionality
        /// </summary>
        private void BlockTriggers()
        {
            //Command only works with DB Version 3 or later
            if (mLastVersion < 3)
                return;

            using (var rse = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, "INSERT INTO TriggerBlock (Flag) VALUES(1)"))
            {
                rse.Execute();
            }
        }

        /// <summary>
        /// Deactivates the update locking functionality
        /// </summary>
        private void EnableTriggers()
        {
            //Command only works with DB Version 3 through 5
            if (mLastVersion < 3 || mLastVersion >= 6)
                return;

            using (var rse = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, "DELETE FROM TriggerBlock"))
            {
                rse.Execute();
            }
        }

        #endregion

        #endregion
    }

}

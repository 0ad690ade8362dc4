/*
 * Manages the local SQLite settings database. A shared instance points at Settings.db3 in a
 * DraraRio folder under the user's application data, and further instances can point at any file
 * path. CheckDatabase brings a file up to the schema version in DatabaseVersion by backing it up
 * and running numbered SQL scripts. The other methods each create a short-lived adapter or writer
 * with the stored connection string, run it, and dispose it. Contacts are saved and deleted
 * together with their four addresses, with contacts and addresses handled by separate writers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using TaldaVo.ConnectLink.Common.Database.Adapters;
using TaldaVo.Common.Exceptions;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Database.Writers;

namespace TaldaVo.ConnectLink.Common.Database
{
    public class SqliteDatabaseConnection
    {
        /// <summary>
        /// Initialized before the static constructor body runs, so that constructor can fill in the
        /// path and connection string.
        /// </summary>
        private static SqliteDatabaseConnection msInstance = new SqliteDatabaseConnection();
        public static SqliteDatabaseConnection Instance { get { return msInstance; } }
        private string mDatabase = "";
        public string DatabaseFileName
        {
            get { return mDatabase; }
        }

        /// <summary>
        /// Checks the file system on every read. Returns false until the path is set and the file
        /// exists.
        /// </summary>
        public bool DatabaseExists
        {
            get
            {
                return File.Exists(mDatabase); 
            }
        }

        private string mConnectionString = "";
        public string ConnectionString
        {
            get { return mConnectionString; }
        }
        /// <summary>
        /// Fixed, since every adapter and writer here is created with SqliteClient.
        /// </summary>
        public DatabaseType DatabaseType { get { return DatabaseType.SqliteClient; } }

        /// <summary>
        /// The schema version this code expects. CheckDatabase runs db{n}.sql for each n above the
        /// stored version up to this value, so raising it to 3 makes a version 1 database run
        /// db2.sql and then db3.sql.
        /// </summary>
        public static long DatabaseVersion { get { return 1; } }

        #region construction
        //For build purposes, I need a default class at first to determine database location.
        private SqliteDatabaseConnection() { }

        /// <summary>
        /// The static constructor runs after msInstance is built by the private constructor. It
        /// then fills in the default path and connection string, creating the data folder if
        /// needed, and creates or upgrades the schema.
        /// </summary>
        static SqliteDatabaseConnection()
        {
            // The folder is created if it is missing because the database file goes inside it.
            // failifmissing=False lets SQLite create the file itself on first open.
            string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            appDataDir = Path.Combine(appDataDir, "DraraRio");

            if (!Directory.Exists(appDataDir))
            {
                DirectoryEx.CreateDirectory(appDataDir);
            }

            msInstance.mDatabase = Path.Combine(appDataDir, "Settings.db3");//default database name for the app.
            msInstance.mConnectionString = string.Format("data source=\"{0}\";failifmissing=False", msInstance.mDatabase);
            // Runs the schema check during type initialization, so a failure here surfaces as a
            // TypeInitializationException the first time the type is used.
            msInstance.CheckDatabase();
        }

        /// <summary>
        /// With failIfMissing true, a missing file throws before any field is set, and the flag is
        /// also written into the connection string as True or False. With checkVersion false, no
        /// schema check or upgrade runs and the file is used as it is.
        /// </summary>
        public SqliteDatabaseConnection(string databasePath, bool failIfMissing, bool checkVersion)
        {
            
            if (failIfMissing && !File.Exists(databasePath))
            {
                throw new DatabaseIntegrityException("Database does not exist", null);
            }

            mDatabase = databasePath;
            mConnectionString = string.Format("data source=\"{0}\";failifmissing={1}", mDatabase, failIfMissing);
            

            if (checkVersion)
            {
                CheckDatabase();                
            }
            
        }
        #endregion construction

        /// <summary>
        /// The steps run in this order: find the scripts folder, read the stored version, back up
        /// an existing database, then run the scripts in ascending order. A stored version above
        /// DatabaseVersion or below 0 throws, and an equal one returns at once. With
        /// DatabaseVersion 1 and a new file reporting 0, no backup is made and only db1.sql runs.
        /// </summary>
        public void CheckDatabase()
        {
            //find the current database version number and apply updates as necessary
            string scriptsDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "Scripts";
            
            // Scripts are looked for next to the executing assembly first, then under the current
            // directory. If neither folder exists, nothing is read and this throws.
            if(!Directory.Exists(scriptsDir))
            {//This path for development
                scriptsDir = Path.Combine(Directory.GetCurrentDirectory(), "Scripts");

                if(!Directory.Exists(scriptsDir))
                {
                    throw new Exception("No path for database creation scripts.");
                }
            }

            ClassLogger logger = new ClassLogger(LoggingLibrary.EventLogLibrary, "SqliteDatabaseConnection");

            long currentVersion = 0;
            // The using block ends before the backup and the scripts, so the version adapter is
            // disposed before the file is copied.
            using (DatabaseVersionAdapter versionAdapter = new DatabaseVersionAdapter(DatabaseType.SqliteClient, ConnectionString))
            {
                currentVersion = versionAdapter.GetLatestVersion();

                if (currentVersion > DatabaseVersion)
                {
                    throw new DatabaseVersionException("Database version is newer than this version of software supports.");
                }
                else if (currentVersion == DatabaseVersion)
                {
                    /*nothing to do here*/
                    return;
                }
                else if (currentVersion < 0)
                {
                    throw new DatabaseIntegrityException("Version number invalid", null);
                }
            }

            //backup the database before we update.
            if (currentVersion != 0)
            {
                try
                {
                    string msg = "Database not current. Version: " + currentVersion + ". Backing up old DB";
                    logger.CreateLogEntry(ErrorSeverity.Information, "CheckDatabase", msg, msg);
                    // The copy takes the database file's name with .backup added and overwrites
                    // any earlier backup, so only the state before the latest upgrade is kept.
                    string backupName = DatabaseFileName + ".backup";
                    File.Copy(DatabaseFileName, backupName, true);
                }
                catch (Exception ex)
                {
                    logger.CreateLogEntry(ErrorSeverity.Error, "CheckDatabase", ex.ToString(), "Error backing up database");
                    // If the backup fails, no update scripts run and the database stays at its old
                    // version. The method throws, so callers are told.
                    throw new DatabaseIntegrityException("Error backing up database", ex);
                }
            }

            //Database version must be increase from 0/this DB doesn't exist, or the current File Version.
            StringBuilder updateResult = new StringBuilder();

            try
            {
                // Each script runs in its own RawSqlExecuter, and its row count is recorded so
                // that a later failure reports which updates had already run. This method does not
                // undo earlier scripts.
                for (long fileVersion = currentVersion + 1; fileVersion <= DatabaseVersion; fileVersion++)
                {
                    string filename = string.Format("db{0}.sql", fileVersion);
                    string scriptPath = Path.Combine(scriptsDir, filename);
                    string sql = File.ReadAllText(scriptPath, Encoding.UTF8);

                    using (RawSqlExecuter updateExecuter = new RawSqlExecuter(DatabaseType.SqliteClient, this.ConnectionString, sql))
                    {
                        int rowsEffected = updateExecuter.Execute();
                        updateResult.AppendFormat("Executed Update #{0}. {1} Row(s) affected.\r\n", fileVersion, rowsEffected);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message carries the start and target versions, the results of the scripts
                // that succeeded, and the error that stopped the run.
                string errorString = String.Format("Database Update Failed. Start Version: {0}. CurrentVersion: {1}.\r\n{2}\r\n{3}",
                                                            currentVersion, DatabaseVersion, updateResult, ex.Message);

                throw new DatabaseIntegrityException(errorString, ex);
            }

            string logString = string.Format("Database Update Succeeded. Start Version: {0}. CurrentVersion: {1}.\r\n{2}",
                                                            currentVersion, DatabaseVersion, updateResult);
            logger.CreateLogEntry(ErrorSeverity.Information, "CheckDatabase", logString, "");
        }

        /// <summary>
        /// Reads one settings object of type T through a GenericSettingsAdapter and returns what
        /// the adapter loaded.
        /// </summary>
        public T GetApplicationSettings<T>()
            where T : IDatabaseSerializable, new()
        {
            using (GenericSettingsAdapter<T> adapter = new GenericSettingsAdapter<T>(DatabaseType.SqliteClient, this.ConnectionString))
            {
                adapter.Execute();
                return adapter.GetSettings();
            }
        }

        /// <summary>
        /// Hands setObject to the adapter's object-taking constructor before running it.
        /// </summary>
        public void SetApplicationSettings<T>(T setObject)
            where T : IDatabaseSerializable, new()
        {
            using (GenericSettingsAdapter<T> adapter = new GenericSettingsAdapter<T>(setObject, DatabaseType.SqliteClient, this.ConnectionString))
            {
                adapter.Execute();
                adapter.GetSettings();
            }
        }

        public void SaveApplcationSettings(IDatabaseSerializable settings)
        {
            using (GenericSettingsWriter writer = new GenericSettingsWriter(DatabaseType.SqliteClient, ConnectionString, settings))
            {
                writer.Execute();
            }
        }

        /// <summary>
        /// Unlike the GetContact overloads, this returns a new empty Contact instead of null when
        /// no row matches. Only the first match is used.
        /// </summary>
        public Contact GetSelfContact(Guid id)
        {
            using (ContactAdapter adapter = new ContactAdapter(DatabaseType.SqliteClient, this.ConnectionString, id))
            {
                adapter.Execute();

                List<Contact> contacts = adapter.GetContacts();

                if (contacts.Count > 0)
                {
                    return contacts[0];
                }

                return new Contact();
            }
        }

        public void SaveContact(Contact contact)
        {
            // Null or empty contacts are ignored; anything else is saved through the list path.
            if (Contact.IsNullOrEmpty(contact)) { return; }

            UpdateContacts(new List<Contact> { contact });
        }

        /// <summary>
        /// Contacts are written first. Then each contact whose ItemId is not DatabaseItem.InvalidId
        /// copies that id to its four addresses, and every address is tagged with its contact's
        /// UniqueId. All addresses go to one AddressesWriter, so a list of 2 contacts yields 8
        /// addresses.
        /// </summary>
        public void UpdateContacts(List<Contact> contacts)
        {
            if (contacts == null || contacts.Count == 0) { return; }

            using (ContactWriter writer = new ContactWriter(DatabaseType.SqliteClient, this.ConnectionString, contacts, null))
            {
                writer.Execute();
            }

            List<Address> addresses = new List<Address>(contacts.Count);
            foreach (Contact contact in contacts)
            {
                if (contact.ItemId != DatabaseItem.InvalidId)
                {
                    contact.Address.ContactId = contact.ItemId;
                    contact.BusinessAddress.ContactId = contact.ItemId;
                    contact.BillingAddress.ContactId = contact.ItemId;
                    contact.OtherAddress.ContactId = contact.ItemId;
                }
                contact.Address.ContactUniqueId = contact.UniqueId;
                addresses.Add(contact.Address);
                contact.BusinessAddress.ContactUniqueId = contact.UniqueId;
                addresses.Add(contact.BusinessAddress);
                contact.BillingAddress.ContactUniqueId = contact.UniqueId;
                addresses.Add(contact.BillingAddress);
                contact.OtherAddress.ContactUniqueId = contact.UniqueId;
                addresses.Add(contact.OtherAddress);
            }

            using (AddressesWriter writer = new AddressesWriter(DatabaseType.SqliteClient, ConnectionString, addresses, null))
            {
                writer.Execute();
            }
        }

        /// <summary>
        /// Deletes the addresses first and the contacts second, each through its own writer. The
        /// address list is gathered the same way as in UpdateContacts, but no ids are set.
        /// </summary>
        public void DeleteContacts(List<Contact> contacts)
        {
            if (contacts == null || contacts.Count == 0) { return; }

            List<Address> addresses = new List<Address>(contacts.Count);
            foreach (Contact contact in contacts)
            {
                addresses.Add(contact.Address);
                addresses.Add(contact.BusinessAddress);
                addresses.Add(contact.BillingAddress);
                addresses.Add(contact.OtherAddress);
            }

            using (AddressesWriter writer = new AddressesWriter(DatabaseType.SqliteClient, ConnectionString, addresses, null))
            {
                writer.ExecuteDelete();
            }

            using (ContactWriter writer = new ContactWriter(DatabaseType.SqliteClient, ConnectionString, contacts, null))
            {
                writer.ExecuteDelete();
            }
        }

        /// <summary>
        /// Loads every contact and deletes them. When no contacts are stored, DeleteContacts
        /// returns without writing.
        /// </summary>
        public void DeleteAllContacts()
        {
            DeleteContacts(GetAllContacts());
        }

        public List<Contact> GetAllContacts()
        {
            using (ContactAdapter adapter = new ContactAdapter(DatabaseType.SqliteClient, this.ConnectionString))
            {
                adapter.Execute();

                return adapter.GetContacts();
            }
        }

        /// <summary>
        /// The three GetContact overloads differ only in the adapter constructor they use. Each
        /// returns the first match or null.
        /// </summary>
        public Contact GetContact(Contact contact)
        {
            using (ContactAdapter adapter = new ContactAdapter(DatabaseType.SqliteClient, this.ConnectionString, contact))
            {
                adapter.Execute();

                List<Contact> contacts = adapter.GetContacts();

                if (contacts.Count > 0)
                {
                    return contacts[0];
                }
                else
                {
                    return null;
                }
            }
        }

        public Contact GetContact(long id)
        {
            // Negative ids return null without querying the database.
            if (id < 0) { return null; }
            using (ContactAdapter adapter = new ContactAdapter(DatabaseType.SqliteClient, this.ConnectionString, id))
            {
                adapter.Execute();

                List<Contact> contacts = adapter.GetContacts();

                if (contacts.Count > 0)
                {
                    return contacts[0];
                }
                else
                {
                    return null;
                }
            }
        }

        public Contact GetContact(Guid guid)
        {
            // An empty Guid returns null without querying the database.
            if (guid == Guid.Empty) { return null; }

            using (ContactAdapter adapter = new ContactAdapter(DatabaseType.SqliteClient, this.ConnectionString, guid))
            {
                adapter.Execute();

                List<Contact> contacts = adapter.GetContacts();

                if (contacts.Count > 0)
                {
                    return contacts[0];
                }
                else
                {
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Thrown by CheckDatabase when the stored version is above DatabaseVersion.
    /// </summary>
    public class DatabaseVersionException : Exception
    {
        public DatabaseVersionException(string msg) : base(msg){}
    }
}

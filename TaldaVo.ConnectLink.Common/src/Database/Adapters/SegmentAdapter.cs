/*
 * Loads rows from the Segments table and turns them into Segment objects complete with bookmarks,
 * customer, inspector and location. Execute(Job) binds the job's ItemId into the prepared "Select"
 * command and remembers the job in mjob. GetSegments then walks ResultsTable and runs one
 * bookmark, two contact and one address lookup per row, through helper adapters sharing this
 * connection. It uses mjob both as each segment's parent and as the fallback source of contacts
 * and location when a row holds InvalidId. FixSegmentModified rewrites LastModifiedTime for the
 * loaded rows and logs what it did.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.Database.Adapters
{
    /// <summary>
    /// Segment adapter.
    /// </summary>
    public class SegmentAdapter : AdapterBase
    {
        /// <summary>
        /// The mQueryString of query.
        /// </summary>
        private string mQueryString = "";

        /// <summary>
        /// Null until Execute(Job) runs. While it is null, every segment gets a null parent job and
        /// no fallback contacts or location are applied.
        /// </summary>
        private Job mjob;
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="connectionString"></param>
        public SegmentAdapter(DatabaseType type, string connectionString)
            : base(type, connectionString)
        {
            mQueryString = string.Format("SELECT * FROM Segments;");
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="connectionString"></param>
        /// <param name="connection"></param>
        public SegmentAdapter(DatabaseType type, string connectionString, DbConnection connection)
            : base(type, connectionString, connection)
        {
            mQueryString = string.Format("SELECT * FROM Segments;");
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="connectionString"></param>
        /// <param name="column"></param>
        /// <param name="value"></param>
        public SegmentAdapter(DatabaseType type, string connectionString, string column, string value)
            : base(type, connectionString)
        {
            DbCommand selectCommand = CreateCommand();
            // The column name can't be a parameter, so it is written into the text as a
            // double-quoted identifier with each inner quote doubled; for example, my"col becomes
            // "my""col". The value itself is bound through @Value, and only the Id column is
            // selected.
            mQueryString = string.Format("SELECT Id FROM Segments WHERE \"{0}\" = @Value;", column.Replace("\"", "\"\""));
            selectCommand.Parameters.Add(CreateParameter(selectCommand, "@Value"));
            selectCommand.Parameters["@Value"].Value = value;
            CommandList.Add("Select", selectCommand);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="connection"></param>
        public SegmentAdapter(DatabaseType type, DbConnection connection, string connectionString)
            : base(type, connectionString, connection)
        {
            // The argument order differs from the other constructors, with connection before
            // connectionString. This is the only constructor that prepares the per-job command
            // Execute(Job) needs.
            CreateCommands();
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Executes the select command.
        /// </summary>
        /// <param name="job"></param>
        public void Execute(Job job)
        {
            // mjob is set before the query, so GetSegments, called afterwards, links the segments
            // to this job.
            mjob = job;
            UpdateParameters(job.ItemId);
            DbCommand cmd = CommandList["Select"];
            cmd.Connection = Connection;
            if (m_resultTable != null)
                m_resultTable.Dispose();

            m_resultTable = GetDataTable(cmd);
        }

        /// <summary>
        /// Update modifiedTime if it's missing.
        /// </summary>
        public void FixSegmentModified()
        {
            var rows = ResultsTable.Select();
            // Without loaded rows, nothing is updated and no warning is logged.
            if (rows.Length == 0) return;

            var sb = new StringBuilder();

            foreach (var row in rows)
            {
                // Every row in the current result is updated, whatever its present
                // LastModifiedTime, to the local time as text in yyyy-MM-dd HH:mm:ss form. Each
                // update runs through its own RawSqlExecuter on ConnectionString rather than the
                // shared Connection, and is disposed right after.
                var sql = string.Format("UPDATE Segments SET LastModifiedTime='{0}' WHERE Id={1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), row["Id"]);
                using (var cmd = new RawSqlExecuter(DatabaseType.SqliteClient, ConnectionString, sql))
                {
                    var result = cmd.Execute();
                    sb.AppendFormat("Executed Update for missing modifiedTime on segment row#{0}. {1} Row(s) affected.\r\n", row, result);
                }
            }

            // Log warning of missing information 
            var logger = new ClassLogger(LoggingLibrary.SeScanLogger, "SegmentAdapter");
            // All the per-row messages, each with its affected row count, go out as a single
            // warning entry.
            logger.CreateLogEntry(ErrorSeverity.Warning, "FixSegmentModified", sb.ToString(), string.Empty);
        }

        /// <summary>
        /// Gets the segments.
        /// </summary>
        /// <returns></returns>
        public List<Segment> GetSegments()
        {
            List<Segment> segments = new List<Segment>();

            // One adapter per lookup kind is created up front and reused for every row. All of
            // them use the shared connection and are fixed to SqliteClient, and they are disposed
            // after the loop.
            ContactAdapter contactAdapter = new ContactAdapter(DatabaseType.SqliteClient, ConnectionString, Connection);
            AddressesAdapter addressesAdapter = new AddressesAdapter(DatabaseType.SqliteClient, ConnectionString, Connection);
            BookmarkAdapter bookmarkAdapter = new BookmarkAdapter(DatabaseType.SqliteClient, ConnectionString, Connection);

            DataRow[] rows = ResultsTable.Select();
            foreach (DataRow row in rows)
            {
                // Create the base segment.
                long id = (long)row["Id"];
                Guid uniqueId = new Guid((byte[])row["UniqueId"]);
                string filePath = row["RelativePath"] as string;
                string name = row["Name"] as string;
                string purpose = row["Purpose"] as string;
                string quote = row["Quote"] as string;
                string call = row["ReasonForCall"] as string;
                string description = row["Description"] as string;
                string privateNote = row["PrivateNote"] as string;
                string source = row["Source"] as string;
                string action = row["Action"] as string;
                string summary = row["Summary"] as string;
                DateTime startTime = (DateTime)row["StartTime"];
                DateTime endTime = (DateTime)row["EndTime"];
                DateTime lastModifiedTime = (DateTime)row["LastModifiedTime"];
                string metaData = row["MetaData"] as string;

                // mjob becomes the segment's parent, so segments built without Execute(Job) have a
                // null job.
                Segment segment = new Segment(id, uniqueId, mjob, filePath, name, purpose, quote, call, description, privateNote, 
                    source, action, summary, startTime, endTime, lastModifiedTime, metaData);

                // Set bookmarks
                bookmarkAdapter.Execute(segment);
                // The bookmarks are read with this segment as their owner and then added to it one
                // by one.
                List<Bookmark> sectionMarkers = bookmarkAdapter.GetBookmarks();
                if (sectionMarkers.Count > 0)
                {
                    foreach (Bookmark marker in sectionMarkers)
                    {
                        segment.AddBookmark(marker, false, false);
                    }
                }

                // Set customer.
                long customerId = (long)row["CustomerId"];
                // ContactAdapter.GetContacts also fills each contact's addresses, so SetContact
                // below can copy all four.
                contactAdapter.Execute(customerId);
                List<Contact> customers = contactAdapter.GetContacts();
                if (customers.Count > 0)
                {
                    // Only the first match is used, and its values go into the segment's existing
                    // Customer object.
                    SetContact(customers[0], segment.Customer);
                }
                else if (customerId == DatabaseItem.InvalidId && mjob != null)
                {
                    // This shares the job's contact object instead of copying it; without a job
                    // the customer is left as is.
                    segment.Customer = mjob.Customer;
                    // The job is marked changed whenever its customer, inspector or location is
                    // shared this way. An id that is neither found nor InvalidId leaves the
                    // segment's own object untouched.
                    mjob.HasChanged = true;
                }

                // Set inspector.
                long inspectorId = (long)row["InspectorId"];
                contactAdapter.Execute(inspectorId);
                List<Contact> inspectors = contactAdapter.GetContacts();
                if (inspectors.Count > 0)
                {
                    SetContact(inspectors[0], segment.Inspector);
                }
                else if (inspectorId == DatabaseItem.InvalidId && mjob != null)
                {
                    segment.Inspector = mjob.Inspector;
                    mjob.HasChanged = true;
                }

                // Set location.
                long locationId = (long)row["LocationId"];
                // Looks up the address by the row's LocationId; as with the contacts, the first
                // match is copied into the segment's existing Location.
                addressesAdapter.Execute(locationId, false);
                List<Address> addresses = addressesAdapter.GetAddresses();
                if (addresses.Count > 0)
                {
                    SetAddress(addresses[0], segment.Location);
                }
                else if (locationId == DatabaseItem.InvalidId && mjob != null)
                {
                    // Here too the job's Location object itself is shared, not copied.
                    segment.Location = mjob.Location;
                    mjob.HasChanged = true;
                }


                // Add segment to segments collection.
                segments.Add(segment);
            }
            // The three helper adapters are released only after every row has been processed.
            contactAdapter.Dispose();
            addressesAdapter.Dispose();
            bookmarkAdapter.Dispose();
            return segments;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Creates commands.
        /// </summary>
        private void CreateCommands()
        {
            DbCommand selectCommand = CreateCommand();
            selectCommand.CommandText = "SELECT * FROM Segments WHERE JobId = @JobId;";
            selectCommand.Parameters.Add(CreateParameter(selectCommand, "@JobId"));
            CommandList.Add("Select", selectCommand);
        }

        /// <summary>
        /// Updates the parameters of the command.
        /// </summary>
        /// <param name="jobId"></param>
        private void UpdateParameters(long jobId)
        {
            CommandList["Select"].Parameters["@JobId"].Value = jobId;
        }

        /// <summary>
        /// Sets the contact object.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dest"></param>
        private void SetContact(Contact source, Contact dest)
        {
            // Unlike the job view's version, all four addresses are copied, matching contacts
            // loaded by ContactAdapter with their addresses filled.
            dest.CopyValuesFrom(source);
            dest.ItemId = source.ItemId;
            dest.UniqueId = source.UniqueId;
            SetAddress(source.Address, dest.Address);
            SetAddress(source.BusinessAddress, dest.BusinessAddress);
            SetAddress(source.BillingAddress, dest.BillingAddress);
            SetAddress(source.OtherAddress, dest.OtherAddress);
        }

        /// <summary>
        /// Sets the address object.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dest"></param>
        private void SetAddress(Address source, Address dest)
        {
            dest.CopyValuesFrom(source);
            dest.ItemId = source.ItemId;
            dest.UniqueId = source.UniqueId;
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
            // Returns null when no Select command exists, as with the plain SELECT * constructors.
            // Otherwise it returns the Select command's parameters, such as @Value for the column
            // lookup text held in mQueryString.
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
            // Empty for the per-job constructor, which leaves mQueryString unset and prepares the
            // Select command instead.
            get { return mQueryString; }
        }

        #endregion Member Properties
    }
}

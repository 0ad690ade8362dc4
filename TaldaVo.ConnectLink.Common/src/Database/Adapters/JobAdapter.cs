/*
 * Reads job rows from the Jobs table and assembles each one into a DatabaseJob with its contacts,
 * location address, segments and, on newer databases, its history. The constructors only choose
 * the WHERE clause. GetJobs then walks the filled ResultsTable and runs helper adapters for every
 * row, most of which share this adapter's connection. It copies their first results into objects
 * the job already owns and attaches this adapter's fill errors to each job.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.Database.Adapters
{
    public class JobAdapter : AdapterBase
    {
        private readonly string mQueryString = "";

        public JobAdapter(DatabaseType type, string connectionString)
            : base(type, connectionString)
        {
            this.mQueryString = string.Format("SELECT * FROM Jobs;");
        }

        public JobAdapter(DatabaseType type, string connectionString, long jobId)
            : base(type, connectionString)
        {
            this.mQueryString = string.Format("SELECT * FROM Jobs WHERE Id = '{0}';", jobId);
        }

        public JobAdapter(string location, DatabaseType type, string connectionString)
            : base(type, connectionString)
        {
            // Quotes in the workspace path are doubled, and a null path matches the empty string.
            this.mQueryString = string.Format("SELECT * FROM Jobs WHERE Workspace = '{0}';", (location ?? "").Replace("'", "''"));
        }

        protected override System.Data.CommandType CommandType
        {
            get
            {
                return CommandType.Text;
            }
        }

        protected override string CommandText
        {
            get
            {
                return this.mQueryString;
            }
        }

        public List<Job> GetJobs()
        {
            List<Job> jobReturnList = new List<Job>();

            // These adapters are created once and re-executed for each row. They depend on
            // this.Connection, which they share with this adapter.
            ContactAdapter contactAdapter = new ContactAdapter(DatabaseType.SqliteClient, this.ConnectionString, this.Connection);
            AddressesAdapter addressAdapter = new AddressesAdapter(DatabaseType.SqliteClient, this.ConnectionString, this.Connection);
            var segmentAdapter = new SegmentAdapter(DatabaseType.SqliteClient, this.Connection, this.ConnectionString);
            // Opens its own connection from the connection string, not the shared one, so it is
            // disposed at the end of this method.
            var hiddenSegmentAdapter = new SegmentAdapter(DatabaseType.SqliteClient, ConnectionString, "LastModifiedTime", "0");
            var jobHistoryAdapter = new JobHistoryAdapter(DatabaseType.SqliteClient, ConnectionString, Connection);

            DataRow[] rows = this.ResultsTable.Select();

            foreach (DataRow row in rows)
            {
                DatabaseJob item = new DatabaseJob();

                item.ItemId = (long)row["Id"];
                item.UniqueId = new Guid((byte[])row["UniqueId"]);
                item.AbsoluteFolderPath = row["FolderPath"] as string;
                item.JobName = row["Name"] as string;
                item.JobId = row["JobId"] as string;
                item.ReasonForCall = row["ReasonForCall"] as string;
                item.Description = row["Description"] as string;
                item.PrivateNote = row["PrivateNote"] as string;
                item.Source = row["Source"] as string;
                item.Serial = row["Serial"] as string;
                item.Version = row["Version"] as string;
                // Convert.ToBoolean accepts the integer form of the column, so a stored 1 becomes
                // true.
                item.DefaultsSaved = Convert.ToBoolean(row["DefaultsSaved"]);
                item.StartTime = (DateTime)row["StartTime"];
                item.EndTime = (DateTime)row["EndTime"];
                item.LastModifiedTime = (DateTime)row["LastModifiedTime"];
                item.MetaData.FromString(row["MetaData"] as string);

                if (item.AbsoluteFolderPath != null)
                {
                    // Set only when the folder path is present; otherwise DatabaseFilePath keeps
                    // its DatabaseJob default.
                    item.DatabaseFilePath = Path.Combine(item.AbsoluteFolderPath, JobLocation.WorkSpace.JobDbFileName);
                }

                // For a cs1000 source (compared case-insensitively), the stored id is replaced by
                // a name-based GUID. It is derived in the URL namespace from the UTC file time of
                // StartTime, so the same start time always yields the same id.
                if (!string.IsNullOrEmpty(item.Source) && item.Source.ToLower() == "cs1000")
                {
                    item.UniqueId = GuidUtility.Create(GuidUtility.UrlNamespace, item.StartTime.ToFileTimeUtc().ToString());
                }

                // Only the first contact returned is used, and it is copied into the job's
                // existing Customer rather than replacing it. An empty result leaves Customer
                // unchanged. The same adapter is then re-executed for the inspector.
                contactAdapter.Execute((long)row["CustomerId"]);

                List<Contact> contactList = contactAdapter.GetContacts();

                if (contactList.Count > 0)
                {
                    this.SetContact(contactList[0], item.Customer);
                }

                contactAdapter.Execute((long)row["InspectorId"]);

                List<Contact> inspectorList = contactAdapter.GetContacts();

                if (inspectorList.Count > 0)
                {
                    this.SetContact(inspectorList[0], item.Inspector);
                }

                addressAdapter.Execute((long)row["LocationId"], false);

                List<Address> addressList = addressAdapter.GetAddresses();

                if (addressList.Count > 0)
                {
                    this.SetAddress(addressList[0], item.Location);
                }

                // Runs once for every job row and does not depend on the current item.
                hiddenSegmentAdapter.Execute();
                hiddenSegmentAdapter.FixSegmentModified();

                segmentAdapter.Execute(item);

                List<Segment> segmentList = segmentAdapter.GetSegments();

                // Segments whose source is rapidreport, in any letter case, go to RapidReports;
                // all others go to Segments.
                foreach (Segment segment in segmentList)
                {
                    if (segment.SegmentSource.ToLowerInvariant() == "rapidreport")
                    {
                        item.RapidReports.Add(segment);
                    }
                    else
                    {
                        item.Segments.Add(segment);
                    }
                }

                //  History 

                long dbVersion;
                // The schema version is read for each row through a separate adapter that opens
                // its own connection.
                using (var vAdapter = new DatabaseVersionAdapter(DatabaseType.SqliteClient, ConnectionString))
                {
                   dbVersion = vAdapter.GetLatestVersion();
                }

                // History is loaded only from version 3 on; on older databases History keeps its
                // default.
                if ( dbVersion >= 3 )
                {
                    jobHistoryAdapter.Execute(item.ItemId);
                    item.History = jobHistoryAdapter.GetJobHistory();
                }

                jobReturnList.Add(item);
                // Reset after all fields are set, so a freshly loaded job does not report itself
                // as changed.
                item.HasChanged = false;

                // FillErrors belong to this adapter, not to the row, so every returned job
                // receives all of them. For example, two errors and three jobs give each job two
                // LoadErrors.
                foreach (Exception ex in this.FillErrors)
                {
                    var rError = new TaldaVo.ConnectLink.Common.ReportableError(ReportableError.ReportableErrorType.DatabaseError)
                    {
                        Details = "An exception occurred reading job database.  " + ex,
                        ItemPath = this.ConnectionString
                    };
                    item.LoadErrors.Add(rError);
                }
                
            }

            // jobHistoryAdapter is not disposed here.
            hiddenSegmentAdapter.Dispose();
            segmentAdapter.Dispose();
            contactAdapter.Dispose();
            addressAdapter.Dispose();

            return jobReturnList;
        }

        /// <summary>
        /// Copies values and ids into the existing dest and into all four of its addresses.
        /// References already held to dest and to its addresses therefore stay valid.
        /// </summary>
        private void SetContact(Contact source, Contact dest)
        {
            dest.CopyValuesFrom(source);
            dest.ItemId = source.ItemId;
            dest.UniqueId = source.UniqueId;
            this.SetAddress(source.Address, dest.Address);
            this.SetAddress(source.BusinessAddress, dest.BusinessAddress);
            this.SetAddress(source.BillingAddress, dest.BillingAddress);
            this.SetAddress(source.OtherAddress, dest.OtherAddress);
        }

        private void SetAddress(Address source, Address dest)
        {
            dest.CopyValuesFrom(source);
            dest.ItemId = source.ItemId;
            dest.UniqueId = source.UniqueId;
        }
    }
}

/*
 * Loads every job together with its customer, inspector and location in one query, then builds
 * DatabaseJob objects and attaches their segments. The query joins Jobs to Contacts twice (aliases
 * c and ci) and to Addresses through WHERE conditions. It prefixes the joined columns with
 * Customer, Inspector or Location, so one row carries all four records, and a job lacking any of
 * the three matches is not returned. GetJobs reads whatever ResultsTable holds and loads all
 * segments once through a SegmentViewAdapter on the same connection. It then copies each contact
 * and address into the objects the new job already owns rather than replacing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.Database.Adapters
{
	/// <summary>
	/// Job view.
	/// </summary>
	public class JobViewAdapter : AdapterBase
	{
		#region Member Variables

		/// <summary>
		/// The mQueryString of query.
		/// </summary>
		private readonly string mQueryString = "";

		#endregion Member Variables

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="connectionString"></param>
		public JobViewAdapter(DatabaseType type, string connectionString)
			: base(type, connectionString)
		{
			// Columns are aliased because Jobs.* and the two Contacts copies share names such as
			// Id and UniqueId. GetJobs reads these aliased names, so renaming one here needs the
			// matching change there.
			mQueryString = string.Format("SELECT Jobs.*, c.Id AS CustomerId, c.UniqueId AS CustomerUniqueId, c.Title AS CustomerTitle, c.FirstName AS CustomerFirstName, " +
				 "c.LastName AS CustomerLastName, c.Company AS CustomerCompany, c.EmailAddress AS CustomerEmailAddress, " +
				 "c.WebAddress AS CustomerWebAddress, c.HomeNumber AS CustomerHomeNumber, c.BusinessNumber AS CustomerBusinessNumber, " +
				 "c.MobileNumber AS CustomerMobileNumber, c.FaxNumber AS CustomerFaxNumber,\tc.MetaData AS CustomerMetaData, " +
				 "ci.Id AS InspectorId, ci.UniqueId AS InspectorUniqueId, ci.Title AS InspectorTitle, ci.FirstName AS InspectorFirstName, " +
				 "ci.LastName AS InspectorLastName, ci.Company AS InspectorCompany, " +
				 "ci.EmailAddress AS InspectorEmailAddress, ci.WebAddress AS InspectorWebAddress, ci.HomeNumber AS InspectorHomeNumber, " +
				 "ci.BusinessNumber AS InspectorBusinessNumber, ci.MobileNumber AS InspectorMobileNumber, " +
				 "ci.FaxNumber AS InspectorFaxNumber, ci.MetaData AS InspectorMetaData, " +
				 "Addresses.Id AS LocationId, Addresses.ContactId AS LocationContactId, Addresses.UniqueId AS LocationUniqueId, " +
				 "Addresses.AddressType as LocationAddressType, Addresses.Street AS LocationStreet, " +
				 "Addresses.City AS LocationCity, Addresses.State AS LocationState, " +
				 "Addresses.PostalCode AS LocationPostalCode, Addresses.Country AS LocationCountry, Addresses.Latitude AS LocationLatitude, " +
				 "Addresses.Longitude AS LocationLongitude, Addresses.MetaData AS LocationMetaData " +
				 "FROM Jobs, Contacts AS c, Contacts AS ci, Addresses " +
				 "WHERE Jobs.CustomerId = c.Id AND Jobs.InspectorId = ci.Id AND Addresses.Id = Jobs.LocationId");
		}

		#endregion Constructors

		#region Member Properties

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
			get { return mQueryString; }
		}

		#endregion Member Properties

		#region Public Methods

		/// <summary>
		/// Gets the jobs.
		/// </summary>
        /// <returns></returns>
        public   List<Job> GetJobs()
		{
			   List<Job> jobs = new List<Job>();
			   // All segments are loaded once for every job and matched by JobId below, rather
			   // than queried per job. The segment adapter is fixed to SqliteClient whatever this
			   // adapter's own type is.
			   SegmentViewAdapter segmentViewAdapter = new SegmentViewAdapter(DatabaseType.SqliteClient, ConnectionString, Connection);
			   segmentViewAdapter.Execute();
			   List<Segment> segmentList = segmentViewAdapter.GetSegments();
			   DataRow[] rows = ResultsTable.Select();
			   foreach (DataRow row in rows)
			   {
				   DatabaseJob tempJob = new DatabaseJob();
				   tempJob.ItemId = (long)row["Id"];
				   tempJob.UniqueId = new Guid((byte[])row["UniqueId"]);
				   tempJob.AbsoluteFolderPath = row["FolderPath"] as string;
				   tempJob.JobName = row["Name"] as string;
				   tempJob.JobId = row["JobId"] as string;
				   tempJob.ReasonForCall = row["ReasonForCall"] as string;
				   tempJob.Description = row["Description"] as string;
				   tempJob.PrivateNote = row["PrivateNote"] as string;
				   tempJob.Source = row["Source"] as string;
				   tempJob.Serial = row["Serial"] as string;
				   tempJob.Version = row["Version"] as string;
				   // Convert.ToBoolean accepts the stored value whether it comes back as a bool or
				   // a number; for example, 1 becomes true.
				   tempJob.DefaultsSaved = Convert.ToBoolean(row["DefaultsSaved"]);
				   tempJob.StartTime = (DateTime)row["StartTime"];
				   tempJob.EndTime = (DateTime)row["EndTime"];
				   tempJob.LastModifiedTime = (DateTime)row["LastModifiedTime"];
				   // The MetaData text is parsed into the job's existing MetaData object rather
				   // than assigned.
				   tempJob.MetaData.FromString(row["MetaData"] as string);
				   if (tempJob.AbsoluteFolderPath != null)
				   {
					   // The database file path is only set here when a folder path is present.
					   tempJob.DatabaseFilePath = System.IO.Path.Combine(tempJob.AbsoluteFolderPath, JobLocation.WorkSpace.JobDbFileName);
				   }
				   if (!string.IsNullOrEmpty(tempJob.Source) && tempJob.Source.ToLower() == "cs1000")
				   {
					   // When Source is "cs1000" in any letter case, the UniqueId read from the
					   // row is replaced by one created from the URL namespace and the start
					   // time's UTC file-time number as text.
					   tempJob.UniqueId = GuidUtility.Create(GuidUtility.UrlNamespace, Convert.ToString(tempJob.StartTime.ToFileTimeUtc()));
				   }
				   // Contacts are built with blank addresses and copied into tempJob.Customer and
				   // tempJob.Inspector, so the job keeps its own objects.
				   SetContact(new Contact((long)row["CustomerId"], new Guid((byte[])row["CustomerUniqueId"]), row["CustomerTitle"] as string, row["CustomerFirstName"] as string,
					   row["CustomerLastName"] as string, row["CustomerCompany"] as string, row["CustomerEmailAddress"] as string, row["CustomerWebAddress"] as string,
					   row["CustomerHomeNumber"] as string, row["CustomerBusinessNumber"] as string, row["CustomerMobileNumber"] as string, row["CustomerFaxNumber"] as string,
					   new Address(), new Address(), new Address(), new Address(), row["CustomerMetaData"] as string),
					   tempJob.Customer);
				   SetContact(new Contact((long)row["InspectorId"], new Guid((byte[])row["InspectorUniqueId"]), row["InspectorTitle"] as string, row["InspectorFirstName"] as string,
					   row["InspectorLastName"] as string, row["InspectorCompany"] as string, row["InspectorEmailAddress"] as string, row["InspectorWebAddress"] as string,
					   row["InspectorHomeNumber"] as string, row["InspectorBusinessNumber"] as string, row["InspectorMobileNumber"] as string, row["InspectorFaxNumber"] as string,
					   new Address(), new Address(), new Address(), new Address(), row["InspectorMetaData"] as string),
					   tempJob.Inspector);
				   // The address type is parsed only when the column holds a string that exactly
				   // names an AddressType member. For example, "Billing" gives Billing, while
				   // "billing", a number or NULL fall back to Home. Latitude and longitude are
				   // cast straight to double, so those columns must hold real values.
				   Address temp = new Address((long)row["LocationId"], new Guid((byte[])row["LocationUniqueId"]), (long)row["LocationContactId"],
					   row["LocationAddressType"] is string && Enum.IsDefined(typeof(AddressType), row["LocationAddressType"]) ? (AddressType)Enum.Parse(typeof(AddressType), (string)row["LocationAddressType"]) : AddressType.Home,
					   row["LocationStreet"] as string, row["LocationCity"] as string, row["LocationState"] as string, row["LocationPostalCode"] as string,
					   row["LocationCountry"] as string, (double)row["LocationLatitude"], (double)row["LocationLongitude"], row["LocationMetaData"] as string);
				   SetAddress(temp, tempJob.Location);
				   // Each job takes only the segments whose JobId equals its ItemId; a job with
				   // none keeps empty lists.
				   Segment[] jobSegments = segmentList.Where(d => d.JobId == tempJob.ItemId).ToArray();
				   if (jobSegments.Any())
				   {
					   foreach (Segment jobSegment in jobSegments)
					   {
						   // Each matched segment gets a back-reference to the job it now belongs
						   // to.
						   jobSegment.Job = tempJob;
						   // A segment goes to RapidReports when SegmentSource equals
						   // "rapidreport" in any letter case, and to Segments otherwise.
						   if (jobSegment.SegmentSource.ToLowerInvariant() == "rapidreport")
						   {
							   tempJob.RapidReports.Add(jobSegment);
						   }
						   else
						   {
							   tempJob.Segments.Add(jobSegment);
						   }
					   }
				   }
				   jobs.Add(tempJob);
			   }
			   // Disposed once all rows are processed; the segment objects it produced stay
			   // attached to the jobs.
			   segmentViewAdapter.Dispose();
			   return jobs;
		   }

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Sets the contact object.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="dest"></param>
		private void SetContact(Contact source, Contact dest)
		{
			// Values are copied into the existing destination, so references to the job's contact
			// stay the same. ItemId and UniqueId are assigned separately. Only the home Address is
			// carried over, and here it is still the blank one the source was built with.
			dest.CopyValuesFrom(source);
			dest.ItemId = source.ItemId;
			dest.UniqueId = source.UniqueId;
			SetAddress(source.Address, dest.Address);
		}

		/// <summary>
		/// Sets the address object.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="dest"></param>
		private void SetAddress(Address source, Address dest)
		{
			// The address gets the same in-place copy, with ItemId and UniqueId set after
			// CopyValuesFrom.
			dest.CopyValuesFrom(source);
			dest.ItemId = source.ItemId;
			dest.UniqueId = source.UniqueId;
		}

		#endregion Private Methods
	}
}

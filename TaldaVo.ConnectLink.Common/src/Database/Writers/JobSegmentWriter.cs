/*
 * Writes a batch of Segment objects into the Segments table and deletes them again, with each
 * public call running inside one transaction on the shared connection. The constructor prepares
 * named, parameterized commands once. UpdateCommands then copies one segment's fields into the
 * Update and Insert parameters, and WriteSegments chooses between update and insert and runs that
 * command. Behavior splits on the connection's DataSource: when it is "jobs", rows are matched by
 * the segment's own ItemId; otherwise they are matched by UniqueId, and the job, contact and
 * location keys are looked up by their UniqueIds in this database. Commands are reused across
 * segments, so parameter values carry over from one segment to the next.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.ConnectLink.Common.Database.Adapters;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.Database.Writers {
	public class JobSegmentWriter : DatabaseInteractionObject {
		/// <summary>
		/// These are the segments that every Execute method works on. The constructor rejects a
		/// null or empty list, so each call has at least one segment.
		/// </summary>
		private readonly List<Segment> mSegments;
		/// <summary>
		/// This is the format template for the Delete command. The id list is put in at {0} when a
		/// delete runs, because the number of ids changes from call to call.
		/// </summary>
		private string mDeleteSql = "";
		private string mDeleteBookmarksSql = "";

		public JobSegmentWriter(DatabaseType type, string connectionString, List<Segment> segments, DbConnection connection) : base(type, connectionString, connection) {
			// A null list and an empty list both raise ArgumentNullException naming segments.
			if (segments == null || segments.Count == 0) throw new ArgumentNullException("segments");
			mSegments = segments;
			// The commands are built here once. Later calls only change parameter values, the
			// CommandText of the two delete commands, and Connection.
			CreateCommands();
		}

		private void CreateCommands() {
			var command = CreateCommand();
			// WriteSegments runs this for rows that already exist. @Id gets the numeric row Id,
			// which is either the segment's ItemId or the Id found by UniqueId.
			command.CommandText = "UPDATE Segments SET JobId=@JobId, UniqueId=@UniqueId, RelativePath=@RelativePath, Name=@Name, Purpose=@Purpose, Quote=@Quote, ReasonForCall=@ReasonForCall, Description=@Description, PrivateNote=@PrivateNote, Source=@Source, Action=@Action, Summary=@Summary, StartTime=@StartTime, EndTime=@EndTime, LastModifiedTime=@LastModifiedTime, CustomerId=@CustomerId, InspectorId=@InspectorId, LocationId=@LocationId, MetaData=@MetaData WHERE Id=@Id;";
			command.Parameters.Add(CreateParameter(command, "@JobId"));
			command.Parameters.Add(CreateParameter(command, "@UniqueId"));
			command.Parameters.Add(CreateParameter(command, "@RelativePath"));
			command.Parameters.Add(CreateParameter(command, "@Name"));
			command.Parameters.Add(CreateParameter(command, "@Purpose"));
			command.Parameters.Add(CreateParameter(command, "@Quote"));
			command.Parameters.Add(CreateParameter(command, "@ReasonForCall"));
			command.Parameters.Add(CreateParameter(command, "@Description"));
			command.Parameters.Add(CreateParameter(command, "@PrivateNote"));
			command.Parameters.Add(CreateParameter(command, "@Source"));
			command.Parameters.Add(CreateParameter(command, "@Action"));
			command.Parameters.Add(CreateParameter(command, "@Summary"));
			command.Parameters.Add(CreateParameter(command, "@StartTime"));
			command.Parameters.Add(CreateParameter(command, "@EndTime"));
			command.Parameters.Add(CreateParameter(command, "@LastModifiedTime"));
			command.Parameters.Add(CreateParameter(command, "@CustomerId"));
			command.Parameters.Add(CreateParameter(command, "@InspectorId"));
			command.Parameters.Add(CreateParameter(command, "@LocationId"));
			command.Parameters.Add(CreateParameter(command, "@MetaData"));
			command.Parameters.Add(CreateParameter(command, "@Id"));
			CommandList.Add("Update", command);

			command = CreateCommand();
			// This has the same column list as Update but without JobId, so an existing row keeps
			// its job.
			command.CommandText = "UPDATE Segments SET UniqueId=@UniqueId, RelativePath=@RelativePath, Name=@Name, Purpose=@Purpose, Quote=@Quote, ReasonForCall=@ReasonForCall, Description=@Description, PrivateNote=@PrivateNote, Source=@Source, Action=@Action, Summary=@Summary, StartTime=@StartTime, EndTime=@EndTime, LastModifiedTime=@LastModifiedTime, CustomerId=@CustomerId, InspectorId=@InspectorId, LocationId=@LocationId, MetaData=@MetaData WHERE Id=@Id;";
			command.Parameters.Add(CreateParameter(command, "@JobId"));
			command.Parameters.Add(CreateParameter(command, "@UniqueId"));
			command.Parameters.Add(CreateParameter(command, "@RelativePath"));
			command.Parameters.Add(CreateParameter(command, "@Name"));
			command.Parameters.Add(CreateParameter(command, "@Purpose"));
			command.Parameters.Add(CreateParameter(command, "@Quote"));
			command.Parameters.Add(CreateParameter(command, "@ReasonForCall"));
			command.Parameters.Add(CreateParameter(command, "@Description"));
			command.Parameters.Add(CreateParameter(command, "@PrivateNote"));
			command.Parameters.Add(CreateParameter(command, "@Source"));
			command.Parameters.Add(CreateParameter(command, "@Action"));
			command.Parameters.Add(CreateParameter(command, "@Summary"));
			command.Parameters.Add(CreateParameter(command, "@StartTime"));
			command.Parameters.Add(CreateParameter(command, "@EndTime"));
			command.Parameters.Add(CreateParameter(command, "@LastModifiedTime"));
			command.Parameters.Add(CreateParameter(command, "@CustomerId"));
			command.Parameters.Add(CreateParameter(command, "@InspectorId"));
			command.Parameters.Add(CreateParameter(command, "@LocationId"));
			command.Parameters.Add(CreateParameter(command, "@MetaData"));
			command.Parameters.Add(CreateParameter(command, "@Id"));
			CommandList.Add("ManualUpdate", command);

			command = CreateCommand();
			// The trailing SELECT last_insert_rowid() makes ExecuteScalar return the new row's Id.
			// WriteSegments casts that value to long and, on a "jobs" connection, stores it back
			// in the segment.
			command.CommandText = "INSERT INTO Segments (JobId, UniqueId, RelativePath, Name, Purpose, Quote, ReasonForCall, Description, PrivateNote, Source, Action, Summary, StartTime, EndTime, LastModifiedTime, CustomerId, InspectorId, LocationId, MetaData) VALUES (@JobId, @UniqueId, @RelativePath, @Name, @Purpose, @Quote, @ReasonForCall, @Description, @PrivateNote, @Source, @Action, @Summary, @StartTime, @EndTime, @LastModifiedTime, @CustomerId, @InspectorId, @LocationId, @MetaData); SELECT last_insert_rowid() AS Id;";
			command.Parameters.Add(CreateParameter(command, "@JobId"));
			command.Parameters.Add(CreateParameter(command, "@UniqueId"));
			command.Parameters.Add(CreateParameter(command, "@RelativePath"));
			command.Parameters.Add(CreateParameter(command, "@Name"));
			command.Parameters.Add(CreateParameter(command, "@Purpose"));
			command.Parameters.Add(CreateParameter(command, "@Quote"));
			command.Parameters.Add(CreateParameter(command, "@ReasonForCall"));
			command.Parameters.Add(CreateParameter(command, "@Description"));
			command.Parameters.Add(CreateParameter(command, "@PrivateNote"));
			command.Parameters.Add(CreateParameter(command, "@Source"));
			command.Parameters.Add(CreateParameter(command, "@Action"));
			command.Parameters.Add(CreateParameter(command, "@Summary"));
			command.Parameters.Add(CreateParameter(command, "@StartTime"));
			command.Parameters.Add(CreateParameter(command, "@EndTime"));
			command.Parameters.Add(CreateParameter(command, "@LastModifiedTime"));
			command.Parameters.Add(CreateParameter(command, "@CustomerId"));
			command.Parameters.Add(CreateParameter(command, "@InspectorId"));
			command.Parameters.Add(CreateParameter(command, "@LocationId"));
			command.Parameters.Add(CreateParameter(command, "@MetaData"));
			CommandList.Add("Insert", command);

			command = CreateCommand();
			// Only the SQL template is kept here, and CommandText is set from it on each delete.
			// For example, ids 12 and 40 give DELETE FROM Segments WHERE Id IN( 12,40 );.
			mDeleteSql = "DELETE FROM Segments WHERE Id IN( {0} );";
			CommandList.Add("Delete", command);

			command = CreateCommand();
			// This template is filled with the same comma-joined id list, but matched against
			// Bookmarks.SegmentId.
			mDeleteBookmarksSql = "DELETE FROM Bookmarks WHERE SegmentId IN( {0} )";
			CommandList.Add("DeleteBookmarks", command);

			command = CreateCommand();
			command.CommandText = "SELECT Id FROM Segments WHERE Id = @Id";
			command.Parameters.Add(CreateParameter(command, "@Id"));
			CommandList.Add("Find", command);

			command = CreateCommand();
			command.CommandText = "SELECT Id FROM Segments WHERE UniqueId = @guid";
			command.Parameters.Add(CreateParameter(command, "@guid"));
			CommandList.Add("FindUnique", command);

			command = CreateCommand();
			command.CommandText = "SELECT Id FROM Jobs";
			// Read with ExecuteScalar, this returns the Id of the first Jobs row. WriteSegments
			// falls back to it when the segment's job cannot be matched.
			CommandList.Add("FindJobId", command);

			command = CreateCommand();
			command.CommandText = "SELECT Id FROM Jobs WHERE Id = @guid";
			command.Parameters.Add(CreateParameter(command, "@guid"));
			CommandList.Add("FindUniqueJobId", command);

			command = CreateCommand();
			command.CommandText = "SELECT Id FROM Contacts WHERE UniqueId = @guid";
			command.Parameters.Add(CreateParameter(command, "@guid"));
			CommandList.Add("FindContactId", command);

			command = CreateCommand();
			command.CommandText = "SELECT Id FROM Addresses WHERE UniqueId = @guid";
			command.Parameters.Add(CreateParameter(command, "@guid"));
			CommandList.Add("FindLocationId", command);
		}

		private void UpdateCommands(Segment e) {
			var findCommand = CommandList["Find"];
			var updateCommand = CommandList["Update"];
			var insertCommand = CommandList["Insert"];

			findCommand.Parameters["@Id"].Value = updateCommand.Parameters["@Id"].Value = e.ItemId;
			updateCommand.Parameters["@JobId"].Value = insertCommand.Parameters["@JobId"].Value = e.Job.ItemId;

			updateCommand.Parameters["@UniqueId"].Value = insertCommand.Parameters["@UniqueId"].Value = e.UniqueId;
			updateCommand.Parameters["@UniqueId"].DbType = insertCommand.Parameters["@UniqueId"].DbType = DbType.Guid;
			updateCommand.Parameters["@RelativePath"].Value = insertCommand.Parameters["@RelativePath"].Value = e.RelativePath;
			updateCommand.Parameters["@Name"].Value = insertCommand.Parameters["@Name"].Value = e.SegmentTitle;
			updateCommand.Parameters["@Purpose"].Value = insertCommand.Parameters["@Purpose"].Value = e.SegmentPurpose;
			updateCommand.Parameters["@Quote"].Value = insertCommand.Parameters["@Quote"].Value = e.SegmentQuote;
			updateCommand.Parameters["@ReasonForCall"].Value = insertCommand.Parameters["@ReasonForCall"].Value = e.SegmentReasonForCall;
			updateCommand.Parameters["@Description"].Value = insertCommand.Parameters["@Description"].Value = e.SegmentDescription;
			updateCommand.Parameters["@PrivateNote"].Value = insertCommand.Parameters["@PrivateNote"].Value = e.SegmentPrivateNote;
			updateCommand.Parameters["@Source"].Value = insertCommand.Parameters["@Source"].Value = e.SegmentSource;
			updateCommand.Parameters["@Action"].Value = insertCommand.Parameters["@Action"].Value = e.SegmentRecommendedAction;
			updateCommand.Parameters["@Summary"].Value = insertCommand.Parameters["@Summary"].Value = e.SegmentSummary;
			updateCommand.Parameters["@StartTime"].Value = insertCommand.Parameters["@StartTime"].Value = e.StartTime;
			updateCommand.Parameters["@EndTime"].Value = insertCommand.Parameters["@EndTime"].Value = e.EndTime;
			updateCommand.Parameters["@LastModifiedTime"].Value = insertCommand.Parameters["@LastModifiedTime"].Value = e.LastModifiedTime;
			// e.Job, e.Customer, e.Inspector and e.Location are all dereferenced here, so each
			// must be non-null for every segment.
			updateCommand.Parameters["@CustomerId"].Value = insertCommand.Parameters["@CustomerId"].Value = e.Customer.ItemId;
			updateCommand.Parameters["@InspectorId"].Value = insertCommand.Parameters["@InspectorId"].Value = e.Inspector.ItemId;
			updateCommand.Parameters["@LocationId"].Value = insertCommand.Parameters["@LocationId"].Value = e.Location.ItemId;
			updateCommand.Parameters["@MetaData"].Value = insertCommand.Parameters["@MetaData"].Value = e.MetaData;
		}

		/// <summary>
		/// Writes every segment in list order inside one transaction. If any write throws, Commit
		/// is skipped, and disposing the transaction rolls back all the writes.
		/// </summary>
		public void Execute() {
			var connection = Connection;
			using(var t = connection.BeginTransaction()) {
				foreach(var segment in mSegments) {
					WriteSegments(connection, segment);
				}
				t.Commit();
			}
		}

		/// <summary>
		/// Deletes the rows for all segments with one statement. On a non-"jobs" connection, each
		/// segment's UniqueId is looked up and segments with no row are dropped. On a "jobs"
		/// connection, the stored ItemIds are used, leaving out InvalidId.
		/// </summary>
		public void ExecuteDelete() {
			var connection = Connection;
			using(var t = connection.BeginTransaction()) {
				string[] ids;
				var command = CommandList["Delete"];
				if(connection.DataSource != "jobs") {
					var idList = new List<string>();
					foreach(var job in mSegments) {
						command = CommandList["FindUnique"];
						command.Connection = connection;
						command.Parameters["@guid"].Value = job.UniqueId;
						command.Parameters["@guid"].DbType = DbType.Guid;
						var r = command.ExecuteScalar();
						// ExecuteScalar gives null when no row matches, so a segment that is not
						// found adds no id.
						if(r != null) idList.Add(r.ToString());
					}
					ids = idList.ToArray();
				} else {
					// For example, ItemIds 5, InvalidId and 9 give ["5","9"].
					ids = mSegments.Select(i => i.ItemId).Where(i => i != DatabaseItem.InvalidId).Select(i => i.ToString()).ToArray();
				}
				command = CommandList["Delete"];
				// The ids are joined with commas into the template, so one statement removes every
				// matched segment.
				command.CommandText = string.Format(mDeleteSql, String.Join(",", ids));
				command.Connection = connection;
				command.ExecuteNonQuery();
				t.Commit();
			}
		}

		/// <summary>
		/// Removes the segments in one transaction, together with their bookmarks and with any
		/// contacts and addresses that the adapters report as unloaded for these segments. The
		/// segment ids are resolved the same way as in ExecuteDelete.
		/// </summary>
		public void ExecuteUnloadedDelete() {
			var connection = Connection;

			using(var t = connection.BeginTransaction()) {
				var contacts = new List<string>();
				var addresses = new List<string>();

				// These helpers share this writer's connection and connection string, but they are
				// always created as SqliteClient, whatever type this writer was given.
				var contactAdapter = new ContactAdapter(DatabaseType.SqliteClient, ConnectionString, Connection, true);
				var addressesAdapter = new AddressesAdapter(DatabaseType.SqliteClient, ConnectionString, Connection, true);
				var addressWriter = new AddressesWriter(DatabaseType.SqliteClient, ConnectionString, Connection);
				var contactWriter = new ContactWriter(DatabaseType.SqliteClient, ConnectionString, Connection);

				var command = CommandList["FindUnique"];
				command.Connection = connection;
				string[] ids;
				if(connection.DataSource != "jobs") {
					var idList = new List<string>();
					foreach(var job in mSegments) {
						command = CommandList["FindUnique"];
						command.Connection = connection;
						command.Parameters["@guid"].Value = job.UniqueId;
						command.Parameters["@guid"].DbType = DbType.Guid;
						var r = command.ExecuteScalar();
						if(r != null) idList.Add(r.ToString());
					}
					ids = idList.ToArray();
				} else {
					ids = mSegments.Select(i => i.ItemId).Where(i => i != DatabaseItem.InvalidId).Select(i => i.ToString()).ToArray();
				}

				// All three lookups finish before any delete runs. The contact ids found here also
				// choose which contact addresses are removed, in addition to the segment
				// addresses.
				contacts.AddRange(contactAdapter.GetUnloadedContacts(ids));
				addresses.AddRange(addressesAdapter.GetUnloadedAddresses(ids));
				addresses.AddRange(addressesAdapter.GetUnloadedContactAddresses(contacts.ToArray()));

				addressWriter.ExecuteDeleteById(addresses);
				contactWriter.ExecuteDeleteById(contacts);

				// Bookmarks are removed by SegmentId before the segments themselves, using the
				// same id list.
				command = CommandList["DeleteBookmarks"];
				command.Connection = connection;
				command.CommandText = string.Format(mDeleteBookmarksSql, String.Join(",", ids));
				command.ExecuteNonQuery();

				command = CommandList["Delete"];
				command.Connection = connection;
				command.CommandText = string.Format(mDeleteSql, String.Join(",", ids));
				command.ExecuteNonQuery();

				t.Commit();
			}
		}

		/// <summary>
		/// Writes one segment through the prepared commands. UpdateCommands must run first, because
		/// the non-"jobs" branch then overwrites only the four key parameters and the match Id on
		/// top of the values it set.
		/// </summary>
		private void WriteSegments(DbConnection connection, Segment e) {
			UpdateCommands(e);

			// On a non-"jobs" connection, the segment's numeric ids are not used. The target row
			// and every foreign key are found by UniqueId in this database.
			if(connection.DataSource != "jobs") {
				var command = CommandList["FindUniqueJobId"];
				command.Connection = connection;
				command.Parameters["@guid"].Value = e.Job.UniqueId;
				command.Parameters["@guid"].DbType = DbType.Guid;
				var r = command.ExecuteScalar();
				// ExecuteScalar returns null when no job matches. In that case the Id from the
				// first row returned by FindJobId is used instead.
				if(!(r is long)) {
					command = CommandList["FindJobId"];
					command.Connection = connection;
					r = command.ExecuteScalar();
				}

				command = CommandList["FindContactId"];
				command.Connection = connection;
				command.Parameters["@guid"].Value = e.Customer.UniqueId;
				command.Parameters["@guid"].DbType = DbType.Guid;
				var c = command.ExecuteScalar();
				// A contact that is not found is stored as long.MinValue instead of null. The
				// inspector and location below use the same fallback.
				if(!(c is long)) {
					c = long.MinValue;
				}

				command = CommandList["FindContactId"];
				command.Connection = connection;
				command.Parameters["@guid"].Value = e.Inspector.UniqueId;
				command.Parameters["@guid"].DbType = DbType.Guid;
				var s = command.ExecuteScalar();
				if(!(s is long)) {
					s = long.MinValue;
				}

				command = CommandList["FindLocationId"];
				command.Connection = connection;
				command.Parameters["@guid"].Value = e.Location.UniqueId;
				command.Parameters["@guid"].DbType = DbType.Guid;
				var l = command.ExecuteScalar();
				if(!(l is long)) {
					l = long.MinValue;
				}

				//Check if segment with this guid already exists
				command = CommandList["FindUnique"];
				command.Connection = connection;
				command.Parameters["@guid"].Value = e.UniqueId;
				command.Parameters["@guid"].DbType = DbType.Guid;
				var o = command.ExecuteScalar();
				// A row that is found is updated in place by its Id. Otherwise a new row is
				// inserted, and in this branch the new Id is not copied back to the segment.
				if(o is long) {
					command = CommandList["Update"];
					command.Parameters["@Id"].Value = (long)o;
					command.Parameters["@JobId"].Value = (long)r;
					command.Parameters["@CustomerId"].Value = (long)c;
					command.Parameters["@InspectorId"].Value = (long)s;
					command.Parameters["@LocationId"].Value = (long)l;
					command.Connection = connection;
					command.ExecuteNonQuery();
				} else {
					command = CommandList["Insert"];
					command.Parameters["@JobId"].Value = (long)r;
					command.Parameters["@CustomerId"].Value = (long)c;
					command.Parameters["@InspectorId"].Value = (long)s;
					command.Parameters["@LocationId"].Value = (long)l;
					command.Connection = connection;
					var i = command.ExecuteScalar();
					// A null scalar means the insert returned no Id. The DatabaseException ends
					// this write and, through Execute, the whole transaction.
					if(i == null) throw new DatabaseException(DataConnectionMode.Transaction, "Unable to insert segment into database", null);
				}
			} else {
				// On a "jobs" connection, a valid ItemId is checked with Find, whose @Id was set
				// by UpdateCommands. If that row no longer exists, the segment is inserted again
				// and takes the new Id.
				if(e.ItemId != DatabaseItem.InvalidId) {
					var findCommand = CommandList["Find"];
					findCommand.Connection = connection;
					var exists = findCommand.ExecuteScalar();
					if(exists != null) {
						var updateCommand = CommandList["Update"];
						updateCommand.Connection = connection;
						updateCommand.ExecuteNonQuery();
					} else {
						var command = CommandList["Insert"];
						command.Connection = connection;
						var i = command.ExecuteScalar();
						if(i == null) throw new DatabaseException(DataConnectionMode.Transaction, "Unable to insert segment into database", null);
						// Storing the new Id keeps the segment in memory tied to its row, so a
						// later Execute updates it instead of inserting it again.
						e.ItemId = (long)i;
					}
				} else {
					// A segment with InvalidId has no row here to match, so it is inserted without
					// a lookup.
					var command = CommandList["Insert"];
					command.Connection = connection;
					var i = command.ExecuteScalar();
					if(i == null) throw new DatabaseException(DataConnectionMode.Transaction, "Unable to insert segment into database", null);
					e.ItemId = (long)i;
				}
			}
		}
	}
}

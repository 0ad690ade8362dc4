using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.Database.Adapters
{
	/// <summary>
	/// Bookmark adapter.
	/// </summary>
	public class BookmarkAdapter : AdapterBase
	{
		#region Member Variables

		/// <summary>
		/// The mQueryString of query.
		/// </summary>
		private readonly string mQueryString = "";

		/// <summary>
		/// Segment to query for.
		/// </summary>
		private Segment mSegment;

		#endregion Member Variables

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="connectionString"></param>
		/// <param name="segment"></param>
		public BookmarkAdapter(DatabaseType type, string connectionString, Segment segment)
			: base(type, connectionString)
		{
			// The id is formatted straight into the text; this query is what the base class runs
			// through CommandText, not the "Select" command.
			mQueryString = string.Format("SELECT * FROM Bookmarks WHERE SegmentId = {0};", segment.ItemId);
			mSegment = segment;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="connectionString"></param>
		/// <param name="segment"></param>
		/// <param name="connection"></param>
		public BookmarkAdapter(DatabaseType type, string connectionString, Segment segment, DbConnection connection)
			: base(type, connectionString, connection)
		{
			mQueryString = string.Format("SELECT * FROM Bookmarks WHERE SegmentId = {0};", segment.ItemId);
			mSegment = segment;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="connectionString"></param>
		public BookmarkAdapter(DatabaseType type, string connectionString)
			: base(type, connectionString)
		{
			// This constructor builds no "Select" command, so Execute(Segment) would fail with a
			// missing key here; use the connection overload for that.
			mQueryString = string.Format("SELECT * FROM Bookmarks;");
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="connectionString"></param>
		/// <param name="connection"></param>
		public BookmarkAdapter(DatabaseType type, string connectionString, DbConnection connection)
			: base(type, connectionString, connection)
		{
			// Only this overload registers the parameterised "Select" command that
			// Execute(Segment) relies on.
			CreateCommands();
		}

		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// Executes the select command.
		/// </summary>
		/// <param name="segment"></param>
		public void Execute(Segment segment)
		{
			// Kept so every bookmark built by GetBookmarks points back to the segment last
			// executed.
			mSegment = segment;
			UpdateParameters(segment.ItemId);
			DbCommand cmd = CommandList["Select"];
			cmd.Connection = Connection;
			// The previous result table is released before being replaced, so each Execute keeps
			// only one table alive.
			if (m_resultTable != null)
				m_resultTable.Dispose();
			m_resultTable = GetDataTable(cmd);
		}

		/// <summary>
		/// Gets the bookmarks.
		/// </summary>
		/// <returns></returns>
		public List<Bookmark> GetBookmarks()
		{
			List<Bookmark> bookmarks = new List<Bookmark>();

			// Reads whatever the last execution left in ResultsTable; call Execute first or the
			// rows belong to an earlier query.
			DataRow[] rows = ResultsTable.Select();

			foreach (DataRow row in rows)
			{
				// UniqueId is stored as a 16-byte blob and TimeStamp must come back as DateTime; a
				// null in either makes the casts throw, while the text columns fall back to null
				// through "as string".
				Bookmark bookmark = new Bookmark((long)row["Id"], new Guid((byte[])row["UniqueId"]), row["Type"] as string, (bool)row["IsSelected"],
					row["Note"] as string, row["PrivateNote"] as string, row["VideoPath"] as string, row["ImagePath"] as string,
					row["AudioPath"] as string, row["DataPath"] as string, row["MetaData"] as string, (DateTime)row["TimeStamp"],
					Convert.ToSingle(row["Count"]), mSegment);
				bookmarks.Add(bookmark);
			}
			return bookmarks;
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Creates commands.
		/// </summary>
		private void CreateCommands()
		{
			DbCommand selectCommand = CreateCommand();
			// Used with Execute(Segment), which sets @SegmentId before each run so one command
			// serves many segments.
			selectCommand.CommandText = "SELECT * FROM Bookmarks WHERE SegmentId = @SegmentId;";
			selectCommand.Parameters.Add(CreateParameter(selectCommand, "@SegmentId"));
			CommandList.Add("Select", selectCommand);
		}

		/// <summary>
		/// Updates the parameters of the command.
		/// </summary>
		/// <param name="segmentId"></param>
		private void UpdateParameters(long segmentId)
		{
			CommandList["Select"].Parameters["@SegmentId"].Value = segmentId;
		}

		#endregion Private Methods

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
	}
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.Database.Adapters
{
    /// <summary>
    /// JobHistory adapter.
    /// </summary>
    public class JobHistoryAdapter : AdapterBase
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
        public JobHistoryAdapter(DatabaseType type, string connectionString)
            : base(type, connectionString)
        {
            mQueryString = string.Format("SELECT * FROM History;");
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="connectionString"></param>
        /// <param name="jobHistoryId"></param>
        public JobHistoryAdapter(DatabaseType type, string connectionString, long jobHistoryId)
            : base(type, connectionString)
        {
            // The parameter is used as a job id: rows are matched on JobId, not on the history
            // row's own Id.
            mQueryString = string.Format("SELECT * FROM History WHERE JobId = {0};", jobHistoryId);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="connectionString"></param>
        /// <param name="connection"></param>
        public JobHistoryAdapter(DatabaseType type, string connectionString, DbConnection connection)
            : base(type, connectionString, connection)
        {
            // Only this overload registers "Select"; Execute(long) needs it.
            CreateCommands();
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Executes the select command.
        /// </summary>
        /// <param name="JobId"></param>
        public void Execute(long JobId)
        {
            UpdateParameters(JobId);
            DbCommand cmd = CommandList["Select"];
            cmd.Connection = Connection;
            if (m_resultTable != null)
                m_resultTable.Dispose();
            m_resultTable = GetDataTable(cmd);
        }

        /// <summary>
        /// Gets the job history.
        /// </summary>
        /// <returns></returns>
        public List<JobHistory> GetJobHistory()
        {
            List<JobHistory> history = new List<JobHistory>();
            // Re-runs the base query from CommandText when one is set; otherwise the rows loaded
            // by Execute(long) are used.
            if (!string.IsNullOrEmpty(mQueryString))
                Execute();
            DataRow[] rows = ResultsTable.Select();

            foreach (DataRow row in rows)
            {
                // Revision is stored as the UTF-8 text of a Guid, not as raw Guid bytes, so it is
                // decoded to a string before parsing; malformed text throws FormatException.
                JobHistory jobHistory = new JobHistory((long)row["Id"], (long)row["JobId"], (DateTime)row["TimeStamp"], (long)row["Type"], new Guid(Encoding.UTF8.GetString((byte[])row["Revision"])));
                history.Add(jobHistory);
            }
            return history;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Creates commands.
        /// </summary>
        private void CreateCommands()
        {
            DbCommand selectCommand = CreateCommand();
            selectCommand.CommandText = "SELECT * FROM History WHERE JobId = @JobId;";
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

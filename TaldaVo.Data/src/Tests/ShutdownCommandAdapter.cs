using System;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Retrieves a <see cref="StepShutdownCommand"/>.
    /// </summary>
    public class ShutdownCommandAdapter : ObjectAdapterBase
    {
        #region Constructors

        /// <summary>
        /// Instantiates a <see cref="ShutdownCommandAdapter"/>.
        /// </summary>
        /// <param name="connectionString">The connection string used to connect to the data source.</param>
        public ShutdownCommandAdapter(string connectionString) :
            base(connectionString)
        {
        }
        #endregion

        #region Properties

        protected override string CommandText => "usp_GetTestShutdownCommands";

        #endregion

        #region Methods

        /// <summary>
        /// Gets whether the shutdown command should execute if the step fails.
        /// </summary>
        /// <returns>True if the command executes on failure; otherwise false.</returns>
        public bool GetExecuteOnFail(int commandId)
        {
            // CommandId is an int, so putting it in the filter text gives a plain numeric
            // comparison.
            DataRow[] commandRows = ResultsTable.Select($"CommandId = {commandId}");
            bool executeOnFail = false;
            if (commandRows?.Length == 1)
            {
                DataRow commandRow = commandRows[0];
                // We don't update bool? with a null value so might be null from database
                executeOnFail = DBNull.Value != commandRow["ExecuteOnFail"] && (bool) commandRow["ExecuteOnFail"];
            }
            else if (commandRows == null || commandRows.Length == 0)
            {
                string mess = $"Requested download of a shutdown command that was not found in the database.  CommandId = {commandId}";
                CreateLogEntry(ErrorSeverity.Recoverable, "GetExecuteOnFail", mess, mess);
            }
            else
            {
                string mess = $"Request for shutdown command returned multiple rows.  CommandId = {commandId}";
                CreateLogEntry(ErrorSeverity.Recoverable, "GetExecuteOnFail", mess, mess);
            }
            return executeOnFail;
        }

        #endregion
    }
}

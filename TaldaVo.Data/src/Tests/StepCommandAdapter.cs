using System;
using System.Data;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// A class for retrieving step commands from the database.
    /// </summary>
    public class StepCommandAdapter : ObjectAdapterBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the StepCommandAdapter class.
        /// </summary>
        /// <param name="connectionString">The connection string used to access the databsae.</param>
        public StepCommandAdapter(string connectionString)
            : base(connectionString)
        {  }
        #endregion


        #region StepCommandAdapter members
        /// <summary>
        /// Gets the command type to be executed in the database, in this case "usp_GetTestStepCommands".
        /// </summary>
        protected override string CommandText
        {
            // GetStepId filters the rows loaded by the last ExecuteCommand call and does not query
            // the database again.
            get { return "usp_GetTestStepCommands"; }
        }

        /// <summary>
        /// A method to get the step ID of a specified step command.
        /// </summary>
        /// <param name="commandId">The database ID of the step command.</param>
        /// <returns>The step ID of the step that is controlled by the command.</returns>
        public int GetStepId(int commandId)
        {
            // Get the step ID of the specified command.
            DataRow[] rows = ResultsTable.Select("CommandId = " + commandId);

            // Set the default return value.
            int stepId = GeneralUtilities.InvalidInt;

            // If there was one result, get the step and set the step ID.
            if ((rows != null) && (1 == rows.Length))
            {
                // Get the step ID.
                DataRow row = rows[0];
                // A DBNull StepId gives InvalidInt. A StepId column that is not Int32 throws
                // InvalidCastException when it is unboxed.
                stepId = (row["StepId"] == System.DBNull.Value) ? GeneralUtilities.InvalidInt : (int)row["StepId"];
            }
            else if ((rows == null) || (0 == rows.Length))
            {
                string message = string.Format("Requested download of a step command that was not found in the database.  CommandId = {0}", commandId);

                // The log entry names GetExecuteOnFail rather than this method.
                CreateLogEntry(ErrorSeverity.Warning, "GetExecuteOnFail", message, message);
            }
            else
            {
                string message = string.Format("Request for step command returned multiple rows.  CommandId = {0}", commandId);

                CreateLogEntry(ErrorSeverity.Warning, "GetExecuteOnFail", message, message);
            }

            return stepId;
        }

        #endregion
    }
}

using System.Data;

using TaldaVo.Common;
using TaldaVo.Data.Base;
using TaldaVo.Data.Hardware;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// A class for retrieving programming commands from the database.
    /// </summary>
    public class ProgrammingCommandAdapter : ObjectAdapterBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ProgrammingCommandAdapter class.
        /// </summary>
        /// <param name="connectionString">The connection string used to access the database.</param>
        public ProgrammingCommandAdapter(string connectionString)
            : base(connectionString)
        {
            // A single mapper is created per adapter and reused by every GetProgrammableItem call.
            m_mapper = new ProgrammableItemMapper();
        }
        
        #endregion


        #region ProgrammingCommandAdapter members
        /// <summary>
        /// Gets the command type to be executed in the database, in this case "usp_GetProgrammerCommands".
        /// </summary>
        protected override string CommandText
        {
            // GetProgrammableItem only searches the rows loaded by the last ExecuteCommand, so
            // ExecuteCommand must run first.
            get { return "usp_GetProgrammerCommands"; }
        }

        /// <summary>
        /// A method to get the underlying programmble item of a specified programming command.
        /// </summary>
        /// <param name="commandId">The database ID of the programming command.</param>
        public ProgrammableItem GetProgrammableItem(int commandId)
        {
            // Get the step ID of the specified command.
            DataRow[] rows = ResultsTable.Select("CommandId = " + commandId);

            // Create the command.
            ProgrammableItem programmableItem = ProgrammableItem.Empty;

            // If there was one result, get the step and set the step ID.
            if ((rows != null) && (1 == rows.Length))
            {
                // Get the step ID.
                programmableItem = m_mapper.Read(rows[0]);
            }
            else if ((rows == null) || (0 == rows.Length))
            {
                // When no row is found, ProgrammableItem.Empty is returned and only a warning is
                // logged; no exception is thrown.
                string message = string.Format("Requested download of a programming command that was not found in the database.  CommandId = {0}", commandId);

                CreateLogEntry(ErrorSeverity.Warning, "GetProgrammableItem", message, message);
            }
            else
            {
                // When several rows match, none of them is used; Empty is returned as well.
                string message = string.Format("Request for programming command returned multiple rows.  CommandId = {0}", commandId);

                CreateLogEntry(ErrorSeverity.Warning, "GetProgrammableItem", message, message);
            }

            return programmableItem;
        }

        #endregion


        #region Private Members
        
        private readonly ProgrammableItemMapper m_mapper;

        #endregion
    }
}

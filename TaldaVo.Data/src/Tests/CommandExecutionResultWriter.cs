/*
 * Writes one CommandExecutionResult through the usp_CreateCommandResult procedure. It turns the
 * item into six parameters: suite result id, command id, outcome text, start time, end time and
 * message.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Data.Base;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
    public class CommandExecutionResultWriter : ObjectWriterBase<CommandExecutionResult>
    {
        public CommandExecutionResultWriter(String connectionString)
            : base(connectionString)
        {
        }

        protected override String CommandText
        {
            get { return "usp_CreateCommandResult"; }
        }

        protected override Collection<IDataParameter> GetParameters(IDbCommand command, CommandExecutionResult item)
        {
            Collection<IDataParameter> parms = new Collection<IDataParameter>();
            IDataParameter parm = command.CreateParameter();

            parm.ParameterName = "TestSuiteResultsId";
            parm.Value = item.TestSuiteResultsId;
            parms.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "TestCommandId";
            // Only the command's ItemId is sent, not the rest of the command.
            parm.Value = item.Command.ItemId;
            parms.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "TestResult";
            // The outcome is sent as the text returned by ToString().
            parm.Value = item.ExecutionResult.ToString();
            parms.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "StartTime";
            // Start and end times are passed as they are, with no conversion.
            parm.Value = item.StartTime;
            parms.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "EndTime";
            parm.Value = item.EndTime;
            parms.Add(parm);

            parm = command.CreateParameter();
            parm.ParameterName = "Message";
            // A message equal to GeneralUtilities.InvalidString is stored as an empty string, so
            // that sentinel never reaches the database.
            if (item.Message != GeneralUtilities.InvalidString)
            {
                parm.Value = item.Message;
            }
            else
            {
                parm.Value = String.Empty;
            }
            parms.Add(parm);

            return parms;
        }
    }
}

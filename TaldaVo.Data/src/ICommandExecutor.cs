/*
 * Contract for running test commands and taking measurements. It also lets a caller check whether
 * a command name is known and turn that command's parameter string into a list of strings.
 */
namespace TaldaVo.Data
{
    using System.Collections.Generic;
    using TaldaVo.Data.Tests;


    public interface ICommandExecutor
    {
        CommandExecutionResult ExecuteCommand(TestCommand command);

        MeasurementResult GetMeasurement(TestMeasurement measurement);

        bool IsKnownCommand(string commandName);

        List<string> EvaluateParameters(string commandName, string parameterString);
    }
}

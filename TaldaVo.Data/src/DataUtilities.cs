/*
 * Holds shared helpers for the data layer: in-place sorting of test commands and steps by their
 * number, and building the mapping exception that mappers throw when a row can't be read.
 */
using System;
using System.Collections.Generic;

using TaldaVo.Common.Exceptions;

namespace TaldaVo.Data
{
    /// <summary>
    /// A static class containing helper methods for data manipulation.
    /// </summary>
    public static class DataUtilities
    {
        internal static void SortCommands(List<Tests.TestCommand> commands)
        {
            // Sorts the caller's list in place in ascending CommandNumber order; List.Sort is not
            // stable, so commands with equal numbers may end up in any order.
            commands.Sort((Tests.TestCommand c1, Tests.TestCommand c2) => 
            {
                return c1.CommandNumber.CompareTo(c2.CommandNumber);
            });
        }

        internal static void SortSteps(List<Tests.TestStep> steps)
        {
            steps.Sort((Tests.TestStep s1, Tests.TestStep s2) =>
            {
                return s1.StepNumber.CompareTo(s2.StepNumber);
            });
        }

        /// <summary>
        /// Only builds and returns the exception; the calling mapper must throw it itself.
        /// </summary>
        internal static DatabaseMappingException CreateMappingException(String className, String mapperName, Exception ex)
        {
            DatabaseMappingException e;
            var message = String.Format("An error occurred mapping type {0} from object {1}", className, mapperName);
            e = new DatabaseMappingException(message, mapperName, className, ex);
            return e;
        }
    }
}

/*
 * Describes a named command string with a set of named parameters and checks a comma-separated
 * argument string against them. AddParameter adds parameters one at a time, rejecting null and
 * duplicate names, and keeps them in a dictionary keyed by name. EvaluateParameters and the
 * Parameters property both work on a list sorted by each parameter's Number, so positional
 * arguments match in that order. Evaluation problems come back as messages, while AddParameter
 * logs and throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
    public class ExecutableCommand : ClassLogger
    {
        private const char PARAMETER_SEPARATOR = ',';

        private readonly String m_commandString;
        private readonly String m_name;
        private readonly Dictionary<String, CommandParameter> m_parameters;

        /// <summary>
        /// Null or empty name and command strings are replaced by GeneralUtilities.InvalidString.
        /// </summary>
        public ExecutableCommand(String name, String commandString)
            : base(LoggingLibrary.TaldaVo, "ExecutableCommand")
        {
            if (!String.IsNullOrEmpty(commandString)) {
                m_commandString = commandString;
            } else {
                m_commandString = GeneralUtilities.InvalidString;
            }

            if (!String.IsNullOrEmpty(name)) {
                m_name = name;
            } else {
                m_name = GeneralUtilities.InvalidString;
            }

            m_parameters = new Dictionary<String, CommandParameter>();
        }

        public String CommandString
        {
            get
            {
                return m_commandString;
            }
        }

        public String Name
        {
            get
            {
                return m_name;
            }
        }

        public ReadOnlyCollection<CommandParameter> Parameters
        {
            get
            {
                // Each read builds a new sorted snapshot, so a collection already returned does
                // not change on later AddParameter calls.
                return new ReadOnlyCollection<CommandParameter>(GetSortedParameterList());
            }
        }

        private IList<CommandParameter> GetSortedParameterList()
        {
            List<CommandParameter> paramList;
            Dictionary<String, CommandParameter>.ValueCollection valueCollection = m_parameters.Values;
            paramList = new List<CommandParameter>(valueCollection);
            // Sorting by Number gives positional order regardless of insertion order. Equal
            // numbers have no guaranteed order, because List.Sort is unstable.
            paramList.Sort((p1, p2) => p1.Number.CompareTo(p2.Number));
            return paramList;
        }

        /// <summary>
        /// Evaluates a comma delimited string representing the parameters.
        /// Returns a list of error messages for missing or invalid parameters.
        /// </summary>
        public List<String> EvaluateParameters(String parameterString)
        {
            List<String> errorMessageList = new List<String>();

            if (!String.IsNullOrEmpty(parameterString) &&
                (parameterString != GeneralUtilities.InvalidString))
            {
                IList<CommandParameter> paramList = GetSortedParameterList();
                // Values are matched by position only. For parameters numbered 1, 2 and 3 and the
                // string "5,abc", the first gets "5", the second gets "abc" and the third gets a
                // missing-value message. Values past the last parameter are ignored. An empty
                // segment, as in "5,,7", is passed on as an empty string, and no value can itself
                // contain a comma.
                String[] parameterValues = parameterString.Split(PARAMETER_SEPARATOR);
                int currentIndex = 0;

                foreach (CommandParameter param in paramList)
                {
                    if (parameterValues.Length > currentIndex)
                    {
                        String currentValue = parameterValues[currentIndex];
                        currentIndex++;
                        param.SetCurrentValue(currentValue);
                        if (!param.CurrentValueIsValid())
                        {
                            errorMessageList.Add("No value supplied for parameter " + param.GetValidityErrorMessage());
                        }
                    }
                    else
                    {
                        errorMessageList.Add("No value supplied for parameter " + param.Name);
                    }
                }
            }
            else if(m_parameters.Count>0)
            {
                // With no usable string, every parameter is reported, in dictionary order and not
                // by Number.
                foreach (KeyValuePair<String, CommandParameter> parameterName in m_parameters)
                {
                    errorMessageList.Add("No value supplied for parameter " + parameterName.Value.Name);
                }
            }

            return errorMessageList;
        }

        public void AddParameter(CommandParameter parameter)
        {
            if (parameter != null)
            {
                String name = parameter.Name;
                // Names are compared with the dictionary's default case-sensitive string
                // comparison, so "Gain" and "gain" count as separate parameters.
                if (!m_parameters.ContainsKey(name))
                {
                    m_parameters.Add(name, parameter);
                }
                else
                {
                    InvalidOperationException e = new InvalidOperationException("Attempted to add duplicate parameter " + name);
                    CreateLogEntry(ErrorSeverity.High, "AddParameter", String.Format("Tried to add a duplicate parameter {0} to the {1} command.", name, m_name), GeneralUtilities.GetLocalizedProgrammingError());
                    throw e;
                }
            }
            else
            {
                ArgumentNullException e = new ArgumentNullException("parameter", "parameter cannot be null");
                CreateLogEntry(ErrorSeverity.High, "AddParameter", "Tried to add a null parameter to the command.", GeneralUtilities.GetLocalizedProgrammingError());
                throw e;
            }
        }
    }
}

/*
 * Extends ExecutableCommand with a set of expected return values keyed by name. AddReturnValue
 * rejects null and duplicate names the same way AddParameter does, logging before it throws.
 * ReturnValues hands out a read-only snapshot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
    public class ExecutableMeasurement : ExecutableCommand
    {
        private readonly Dictionary<String, ExpectedResult> m_returnValues;

        public ExecutableMeasurement(String name, String commandString)
            : base(name, commandString)
        {
            m_returnValues = new Dictionary<String, ExpectedResult>();
        }

        /// <summary>
        /// Copies the current values into a new array on each call, so later additions do not
        /// affect the returned collection. The collection follows dictionary order without any
        /// sorting, and it is empty when nothing was added.
        /// </summary>
        public ReadOnlyCollection<ExpectedResult> ReturnValues()
        {
            Dictionary<String, ExpectedResult>.ValueCollection valueCollection = m_returnValues.Values;
            ExpectedResult[] returnValueArray = new ExpectedResult[valueCollection.Count];
            if (valueCollection.Count > 0)
            {
                valueCollection.CopyTo(returnValueArray, 0);
            }
            return new ReadOnlyCollection<ExpectedResult>(returnValueArray);
        }

        public void AddReturnValue(ExpectedResult returnValue)
        {
            if (returnValue != null)
            {
                String name = returnValue.Name;
                if (!m_returnValues.ContainsKey(name))
                {
                    m_returnValues.Add(name, returnValue);
                }
                else
                {
                    InvalidOperationException e = new InvalidOperationException("Attempted to add duplicate return value " + name);
                    // Name is the inherited property, which holds GeneralUtilities.InvalidString
                    // when the command was built with a null or empty name.
                    CreateLogEntry(ErrorSeverity.High, "AddReturnValue", String.Format("Tried to add a duplicate return value {0} to the {1} command.", name, Name), GeneralUtilities.GetLocalizedProgrammingError());
                    throw e;
                }
            }
            else
            {
                ArgumentNullException e = new ArgumentNullException("returnValue", "return value cannot be null");
                CreateLogEntry(ErrorSeverity.High, "AddReturnValue", "Tried to add a null return value to the command.", GeneralUtilities.GetLocalizedProgrammingError());
                throw e;
            }
        }
    }
}

/*
 * Extends a command result with named expected results for a measurement, kept in a dictionary
 * keyed by result name. Callers add each expected result once, then read and set its per-item
 * values by name, and SetResult folds the validity of every expected result into the pass or fail
 * outcome and message. Unknown or duplicate names are logged and raised as
 * InvalidOperationException. The dictionary is serialized with its own format number ahead of the
 * command result data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
	[Serializable]
	public class MeasurementResult : CommandExecutionResult
	{
		private const int VERSION = 1;

		/// <summary>
		/// Keys are the ExpectedResult names, and each name appears once.
		/// </summary>
		private readonly Dictionary<string,ExpectedResult> m_results;

		/// <summary>
		/// The base constructor rejects a null measurement.
		/// </summary>
		public MeasurementResult(int databaseId, TestMeasurement measurement) : base(databaseId, measurement)
		{
			m_results = new Dictionary<string, ExpectedResult>();
		}

		protected MeasurementResult(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			int version;

			version = info.GetInt32("MeasurementResultVersion");
			
			m_results = (Dictionary<string, ExpectedResult>) info.GetValue("Results", typeof(Dictionary<string, ExpectedResult>));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("MeasurementResultVersion",VERSION);
			info.AddValue("Results",m_results);

			base.GetObjectData(info, context);
		}

		public TestMeasurement Measurement
		{
			// Null when Command has been set to null or replaced by something other than a
			// TestMeasurement.
			get { return Command as TestMeasurement; }
		}


		public void AddResult(ExpectedResult result)
		{
			// A second result with the same name is rejected rather than overwriting the first.
			if (!m_results.ContainsKey(result.Name))
			{
				m_results.Add(result.Name, result);
			}
			else
			{
				InvalidOperationException incorrectUseError = new InvalidOperationException("Result " + result.Name + " already exists.");

				CreateLogEntry(ErrorSeverity.Development, "AddResult", "Attempted to add duplicate measurment return value",
					GeneralUtilities.GetLocalizedProgrammingError());

				throw incorrectUseError;
			}

		}

		/// <summary>
		/// itemNumber is passed through to the expected result, which picks the value.
		/// </summary>
		public string GetExpectedResultValue(string expectedResultName, int itemNumber)
		{
			if (m_results.ContainsKey(expectedResultName))
			{
				return m_results[expectedResultName].GetCurrentValue(itemNumber);
			}
			else
			{
				InvalidOperationException programmingError = new InvalidOperationException("Requested result for unknown result " + expectedResultName);

				CreateLogEntry(ErrorSeverity.Development, "GetExpectedResultValue", programmingError.Message,
					GeneralUtilities.GetLocalizedProgrammingError());

				throw programmingError;

			}
		}

		public ReadOnlyCollection<ExpectedResult> ExpectedResults
		{
			get
				{
					Dictionary<string, ExpectedResult>.ValueCollection valueCollection;

					valueCollection = m_results.Values;

					// Copies the values into a new list, so later additions do not show in the
					// returned collection; the order follows the dictionary's enumeration.
					return new ReadOnlyCollection<ExpectedResult>(new List<ExpectedResult>(valueCollection));
				}
		}

		public void SetExpectedResultValue(string expectedResultName, int itemNumber, string value)
		{
			if (m_results.ContainsKey(expectedResultName))
			{
				m_results[expectedResultName].SetCurrentValue(value, itemNumber);
			}
			else
			{
				InvalidOperationException programmingError = new InvalidOperationException("Requested result for unknown result " + expectedResultName);

				CreateLogEntry(ErrorSeverity.Development, "SetExpectedResultValue", programmingError.Message,
					GeneralUtilities.GetLocalizedProgrammingError());

				throw programmingError;

			}
		}

		/// <summary>
		/// Starts from Passed with an empty message. Each invalid expected result then switches the
		/// outcome to Failed and appends its error text followed by ". ", so two failing results
		/// with messages A and B give "A. B. ". With no expected results the outcome stays Passed.
		/// </summary>
		public void SetResult()
		{
			ExpectedResult tempResult;

			ExecutionResult = TaldaVo.Data.ExecutionResult.Passed;

			Message = string.Empty;

			foreach (KeyValuePair<string, ExpectedResult> pair in m_results)
			{
				tempResult = pair.Value;

				if (!tempResult.CurrentValuesAreValid())
				{
					ExecutionResult = TaldaVo.Data.ExecutionResult.Failed;

					Message = Message + tempResult.GetErrorMessage() + ". "; 

				}
			}

		}

		public ExpectedResult GetResult(string resultName)
		{
			if (m_results.ContainsKey(resultName))
			{
				return m_results[resultName];
			}
			else
			{
				
				InvalidOperationException programmingError = new InvalidOperationException("Result " + resultName + " not found.");

				CreateLogEntry(ErrorSeverity.Development, "GetResult", "Requested result that was not found " + resultName,
					"Requested result that was not found " + resultName);
				
				throw programmingError;
				
			}
			
		}
		
		//Validation Methods
		protected override ValidationResult ValidateInternal()
		{
			ValidationResult toReturn;

			ValidationResult resultItemValidateResult;

			toReturn = new ValidationResult("MeasurementResult", "The results of a measurement.");

			resultItemValidateResult = Validate();

			if (resultItemValidateResult.IsInvalid)
			{
				ValidationResult.CombineResults(toReturn, resultItemValidateResult);
			}

			return toReturn;
		}
	}

}

/*
 * Records the outcome of running one test command: the command, the start and end times and a
 * test-suite results id, on top of the base result. A command is required at construction, but the
 * Command setter accepts null later. The fields are serialized with a format number of 1 ahead of
 * the base data.
 */
using System;
using System.Runtime.Serialization;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
	[Serializable]
	public class CommandExecutionResult : Result
	{
		private const int VERSION = 1;

		private TestCommand m_command;
		
		private DateTime m_endTime;
		
		private DateTime m_startTime;
		
		private int m_testSuiteResultsId;

		/// <summary>
		/// A null command is logged at development severity and rejected with ArgumentNullException
		/// before any field is set.
		/// </summary>
		public CommandExecutionResult(int databaseId, TestCommand command) : base(databaseId)
		{
			if (command == null)
			{
				ArgumentNullException programmingError = new ArgumentNullException("command", "command cannot be null");
				CreateLogEntry(ErrorSeverity.Development, "Constructor", "CommandExecutionResult constructor called with a null command parameter.",
					GeneralUtilities.GetLocalizedProgrammingError());
				throw programmingError;

			}
			else
			{
				m_command = command;
				// Both times start at the local construction time, taken by two separate calls, so
				// the recorded duration is near zero until callers set StartTime and EndTime.
				m_startTime = DateTime.Now;
				m_endTime = DateTime.Now;
				// InvalidInt marks the id as unset.
				m_testSuiteResultsId = GeneralUtilities.InvalidInt;
			}

		}

		protected CommandExecutionResult(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			int version;

			// The format number is read, but every field is read the same way whatever its value.
			version = info.GetInt32("CommandExecutionResultVersion");

			m_command = (TestCommand) info.GetValue("Command", typeof(TestCommand));
			
			m_startTime = info.GetDateTime("StartTime");
			
			m_endTime = info.GetDateTime("EndTime");
			
			m_testSuiteResultsId = info.GetInt32("TestSuiteResultsId");
		}

		public TestCommand Command
		{
			get { return m_command; }
			set {
					if (value != null)
					{
						m_command = value;
					}
					else
					{
						m_command = null;
					}
	                }
		}

		public DateTime EndTime
		{
			get { return m_endTime; }
			set { m_endTime = value; }
		}

		public DateTime StartTime
		{
			get { return m_startTime; }
			set { m_startTime = value; }
		}

		public int TestSuiteResultsId
		{
			get { return m_testSuiteResultsId; }
			set { m_testSuiteResultsId = value; }
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("CommandExecutionResultVersion",VERSION);
			info.AddValue("Command",m_command);
			info.AddValue("StartTime",m_startTime);
			info.AddValue("EndTime",m_endTime);
			info.AddValue("TestSuiteResultsId",m_testSuiteResultsId);

			base.GetObjectData(info, context);
		}

		//Validation Methods
		protected override ValidationResult ValidateInternal()
		{
			ValidationResult toReturn;

			ValidationResult resultItemValidateResult;

			toReturn = new ValidationResult("CommandExecutionResult", "The results of a command execution.");

			// Errors from Validate are merged into this result only when it reports invalid.
			resultItemValidateResult = Validate();

			if (resultItemValidateResult.IsInvalid)
			{
				ValidationResult.CombineResults(toReturn, resultItemValidateResult);
			}

			return toReturn;
		}
	}
}

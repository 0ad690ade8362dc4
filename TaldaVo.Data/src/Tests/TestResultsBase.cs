/*
 * Collects the outcomes of a test's startup and shutdown commands, together with start and end
 * times, on top of Result. Each added command result is appended to its list and folded into the
 * test's own ExecutionResult by UpdateResult, so the overall outcome follows the commands as they
 * are added. Validation combines the Result checks with those of every stored command result. Both
 * lists and both times round-trip through GetObjectData and the serialization constructor, along
 * with a version number, under matching keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Security.Permissions;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
  public class TestResultsBase : Result
  {
    private const int VERSION = 1;

    /// <summary>
    /// Indexed low to high.
    /// </summary>
    private readonly List<CommandExecutionResult> m_shutdownCommandResults;
    /// <summary>
    /// Indexed low to high.
    /// </summary>
    private readonly List<CommandExecutionResult> m_startupCommandResults;
    private DateTime m_endTime;
    private DateTime m_startTime;

    /// <summary>
    /// Both times start at GeneralUtilities.InvalidDate and both lists start empty, so a new object
    /// has no command results.
    /// </summary>
    public TestResultsBase(int databaseId)
      : base(databaseId)
    {
      m_startupCommandResults = new List<CommandExecutionResult>();
      m_shutdownCommandResults = new List<CommandExecutionResult>();
      m_startTime = GeneralUtilities.InvalidDate;
      m_endTime = GeneralUtilities.InvalidDate;

    }
    protected TestResultsBase(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      const string StartupCommandResultsName = "StartupCommandResults";
      const string ShutdownCommandResultsName = "ShutdownCommandResults";
      const string StartTimeName = "StartTime";
      const string EndTimeName = "EndTime";
      const string VersionName = "TestResultsBaseVersion";
      int version = info.GetInt32(VersionName);
      // The lists are restored whole from serialized values rather than rebuilt through the Add
      // methods, so UpdateResult does not run during deserialization and the stored
      // ExecutionResult is used as is.
      m_startupCommandResults = (List<CommandExecutionResult>)(info.GetValue(StartupCommandResultsName, typeof(List<CommandExecutionResult>)));
      m_shutdownCommandResults = (List<CommandExecutionResult>)(info.GetValue(ShutdownCommandResultsName, typeof(List<CommandExecutionResult>)));
      m_startTime = info.GetDateTime(StartTimeName);
      m_endTime = info.GetDateTime(EndTimeName);
    }

    #region Public Properties
    /// <summary>
    /// This class's keys are added first, and then base.GetObjectData adds the outcome and message.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      const string StartupCommandResultsName = "StartupCommandResults";
      const string ShutdownCommandResultsName = "ShutdownCommandResults";
      const string StartTimeName = "StartTime";
      const string EndTimeName = "EndTime";
      const string VersionName = "TestResultsBaseVersion";

      info.AddValue(VersionName, VERSION);
      info.AddValue(StartupCommandResultsName, m_startupCommandResults);
      info.AddValue(ShutdownCommandResultsName, m_shutdownCommandResults);
      info.AddValue(StartTimeName, m_startTime);
      info.AddValue(EndTimeName, m_endTime);
      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Indicates the starting time for the test.
    /// </summary>
    public DateTime StartTime
    {
      get { return m_startTime; }
      set
      {
        if(value != m_startTime)
        {
          m_startTime = value;
        }
      }
    }

    /// <summary>
    /// Indicates the ending time for the test.
    /// </summary>
    public DateTime EndTime
    {
      get { return m_endTime; }
      set
      {
        if(value != m_endTime)
        {
          m_endTime = value;
        }
      }
    }

    /// <summary>
    /// Provides access to the array of execution results for
    /// a test startup command.
    /// </summary>
    public ReadOnlyCollection<CommandExecutionResult> StartupCommandResults
    {
      // Each access wraps the live list in a new ReadOnlyCollection, so callers cannot add items
      // but do see results added later.
      get { return new ReadOnlyCollection<CommandExecutionResult>(m_startupCommandResults); }
    }

    /// <summary>
    /// Provides access to the array of execution results for
    /// a test shutdown command.
    /// </summary>
    public ReadOnlyCollection<CommandExecutionResult> ShutdownCommandResults
    {
      get { return new ReadOnlyCollection<CommandExecutionResult>(m_shutdownCommandResults); }
    }
  
    /// <summary>
    /// Adds the specified startup command execution result.
    /// </summary>
    /// <param name="result">The execution result to carry over into the test item.</param>
    public void AddStartupCommandResult(CommandExecutionResult result)
    {
      // A null result is ignored without error, and both the list and ExecutionResult stay
      // unchanged.
      if(result != null)
      {
        m_startupCommandResults.Add(result);
        UpdateResult(result);
      }
    }

    /// <summary>
    /// Adds the specified shutdown command execution result.
    /// </summary>
    /// <param name="result">The execution result to carry over into the test item.</param>
    public void AddShutdownCommandResult(CommandExecutionResult result)
    {
      if(result != null)
      {
        m_shutdownCommandResults.Add(result);
        UpdateResult(result);
      }
    }
    #endregion

    #region Protected Methods
    /// <summary>
    /// The first result decides the outcome while it is still Unknown; after that only Failed
    /// changes it. For example, Unknown followed by a non-failed result X gives X, a Failed result
    /// then gives Failed, and any later non-failed result leaves it Failed.
    /// </summary>
    protected virtual void UpdateResult(Result result)
    {
      if(ExecutionResult == ExecutionResult.Unknown)
      {
        ExecutionResult = result.ExecutionResult;
      }
      else if(result.ExecutionResult == ExecutionResult.Failed)
      {
        ExecutionResult = ExecutionResult.Failed;
      }
    }

    protected override ValidationResult ValidateInternal()
    {
      const string ResultBase = "ResultBase";
      ValidationResult validationResult = new ValidationResult(ResultBase, "base execution results");
      ValidationResult result = base.ValidateInternal();
      if(result.IsInvalid)
      {
        ValidationResult.CombineResults(validationResult, result);
      }

      // Only invalid command results are merged, the startup ones first and then the shutdown
      // ones.
      foreach(CommandExecutionResult entry in m_startupCommandResults)
      {
        result = entry.Validate();
        if(result.IsInvalid)
        {
          ValidationResult.CombineResults(validationResult, result);
        }
      }

      foreach(CommandExecutionResult entry in m_shutdownCommandResults)
      {
        result = entry.Validate();
        if(result.IsInvalid)
        {
          ValidationResult.CombineResults(validationResult, result);
        }
      }
      return validationResult;
    }
    #endregion
  }
}

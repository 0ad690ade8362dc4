/*
 * Abstract serializable base for execution results, adding an execution outcome and a message to a
 * database item. New results start with ExecutionResult.Unknown and an invalid-string message, and
 * validation warns while the outcome is still Unknown. Both values round-trip through
 * GetObjectData and the serialization constructor under matching keys.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
  [Serializable]
  public abstract class Result : DatabaseItem
  {
    #region Instance Fields
    private ExecutionResult m_executionResult;
    private string m_message;
    #endregion

    /// <summary>
    /// Used by child classes in their constructors.
    /// </summary>
    /// <param name="databaseId">This value is used as part of the persistence process.</param>
    protected Result(int databaseId)
      : base(databaseId)
    {
      m_executionResult = ExecutionResult.Unknown;
      m_message = GeneralUtilities.InvalidString;
    }

    /// <summary>
    /// The keys read here must match those written in GetObjectData.
    /// </summary>
    protected Result(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      m_executionResult = (ExecutionResult)info.GetValue("ExecutionResult", typeof(ExecutionResult));
      m_message = info.GetString("Message");
    }

    #region Public Properties
    public ExecutionResult ExecutionResult
    {
      get { return m_executionResult; }
      set { m_executionResult = value; }
    }

    /// <summary>
    /// The key is the database id as text; for example, id 17 gives "17".
    /// </summary>
    public override string Key
    {
      get { return ItemId.ToString(); }
    }

    public string Message
    {
      get { return m_message; }
      // Null becomes GeneralUtilities.InvalidString, but an empty string is kept as given.
      set
      {
        if(value != null)
        {
          m_message = value;
        }
        else
        {
          m_message = GeneralUtilities.InvalidString;
        }
      }
    }
    #endregion

    #region Public Methods
    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("ExecutionResult", m_executionResult);
      info.AddValue("Message", m_message);
      base.GetObjectData(info, context);
    }
    #endregion

    #region Protected Methods
    /// <summary>
    /// An Unknown outcome is reported as a warning; any other value yields no error at this level.
    /// </summary>
    protected override ValidationResult ValidateInternal()
    {
      const string ResultMember = "Result";

      ValidationResult validationResult = new ValidationResult(ResultMember, "The results of an execution.");

      if(m_executionResult == ExecutionResult.Unknown)
      {
        ValidationError error = new ValidationError("ExecutionResult", m_executionResult.ToString(), "The execution status has not been set") { Severity = ErrorSeverity.Warning };
        validationResult.AddError(error);
      }
      return validationResult;
    }
    #endregion
  }
}

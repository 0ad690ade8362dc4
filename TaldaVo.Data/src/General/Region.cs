/*
 * Holds a named geographical region and its abbreviation as a serializable database item. A null
 * or empty name or abbreviation is replaced with GeneralUtilities.InvalidString at construction,
 * and ValidateInternal later reports that marker as an unset value. GetObjectData writes both
 * strings under fixed keys and the serialization constructor reads them back, with the base class
 * handling its own data in each direction. Validation problems, including over-long values, are
 * reported as warnings and never stop construction.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.General
{
  [Serializable]
  public class Region : DatabaseItem
  {
    #region Static Fields
    #endregion

    #region Instance Fields
    /// <summary>
    /// These limits are checked only during validation, so a longer value is still stored; for
    /// example, an abbreviation of length 4 exceeds 3 and yields a warning.
    /// </summary>
    private const int MAX_ABBREVIATION_LENGTH = 3;
    private const int MAX_NAME_LENGTH = 30;
    private readonly string m_abbreviation;
    private readonly string m_name;
    #endregion

    #region Public Constructors
    public Region(int databaseId, string name, string abbreviation)
      : base(databaseId)
    {
      if(!string.IsNullOrEmpty(abbreviation))
      {
        m_abbreviation = abbreviation;
      }
      else
      {
        m_abbreviation = GeneralUtilities.InvalidString;
      }
      if(!string.IsNullOrEmpty(name))
      {
        m_name = name;
      }
      else
      {
        m_name = GeneralUtilities.InvalidString;
      }
    }

    /// <summary>
    /// The key strings here must stay identical to those in GetObjectData, or a round trip cannot
    /// find the values.
    /// </summary>
    public Region(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      const string NameName = "RegionName";
      const string AbbreviationName = "RegionAbbreviation";

      m_name = info.GetString(NameName);
      m_abbreviation = info.GetString(AbbreviationName);
    }
    #endregion

    #region Public Properties
    public string Abbreviation
    {
      get { return m_abbreviation; }
    }

    public string Name
    {
      get { return m_name; }
    }

    /// <summary>
    /// Builds a new instance on every access, so two reads return different objects.
    /// </summary>
    public static Region Empty
    {
      get { return new Region(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString); }
    }
    #endregion

    #region Public Methods
    public Region Copy()
    {
      return GeneralUtilities.GetCopy(this);
    }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      const string NameName = "RegionName";
      const string AbbreviationName = "RegionAbbreviation";

      info.AddValue(NameName, m_name);
      info.AddValue(AbbreviationName, m_abbreviation);
      base.GetObjectData(info, context);
    }
    #endregion

    #region Protected Methods
    protected override ValidationResult ValidateInternal()
    {
      const string Member = "Region";
      ValidationError error;
      ValidationResult validationResult = new ValidationResult(Member, "A geographical region designation");
      // Base validation errors are merged in first, and only when the base result is invalid.
      ValidationResult result = base.ValidateInternal();
      if(result.IsInvalid)
      {
        ValidationResult.CombineResults(validationResult, result);
      }

      // The else-if means the length check runs only for a value that was actually set; an unset
      // abbreviation gets just the default warning.
      if(m_abbreviation == GeneralUtilities.InvalidString)
      {
        error = new ValidationError("Abbreviation", m_abbreviation, "The Abbreviation is set to the default.");
        error.Severity = ErrorSeverity.Warning;
        error.DeveloperMessage = "The Abbreviation value has not been set.";
        error.UserMessage = error.DeveloperMessage;
        validationResult.AddError(error);
      }
      else if(m_abbreviation.Length > MAX_ABBREVIATION_LENGTH)
      {
        error = new ValidationError("Abbreviation", m_abbreviation, "The Abbreviation length limit has been exceeded.");
        error.Severity = ErrorSeverity.Warning;
        error.DeveloperMessage = "The Abbreviation setting exceeds the maximum allowable length of " + MAX_ABBREVIATION_LENGTH + " characters.";
        error.UserMessage = error.DeveloperMessage;
        validationResult.AddError(error);
      }

      if(m_name == GeneralUtilities.InvalidString)
      {
        error = new ValidationError("Name", m_name, "The Name is set to the default.");
        error.Severity = ErrorSeverity.Warning;
        error.DeveloperMessage = "The Name value has not been set.";
        error.UserMessage = error.DeveloperMessage;
        validationResult.AddError(error);
      }
      else if(m_name.Length > MAX_NAME_LENGTH)
      {
        error = new ValidationError("Name", m_name, "The Name length limit has been exceeded.");
        error.Severity = ErrorSeverity.Warning;
        error.DeveloperMessage = "The Name setting exceeds the maximum allowable length of " + MAX_NAME_LENGTH + " characters.";
        error.UserMessage = error.DeveloperMessage;
        validationResult.AddError(error);
      }

      return validationResult;
    }
    #endregion

  }
}

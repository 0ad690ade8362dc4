/*
 * Abstract serializable base for test commands. It stores the command number, target, command
 * name, parameter string and a continue-on-fail flag taken from a CommandInfo, plus a command
 * target type and a data storage option set afterwards. The target type and storage option start
 * as their Empty instances, and their setters replace null with Empty again, so TargetType and
 * DataStorageOptionName can read them directly. The string setters map null or empty input to
 * GeneralUtilities.InvalidString. GetObjectData writes a version number and all fields under fixed
 * keys, and the serialization constructor reads the same keys back.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
  [Serializable]
  public abstract class TestCommand : TestItem
  {
    #region Instance Fields
    private const int VERSION = 1;
    private string m_commandName;
    private int m_commandNumber;
    private CommandTargetType m_commandTargetType;
    private bool m_continueOnFail;
    private DataStorageOption m_dataStorageOption;
    private string m_parameterString;
    private string m_targetName;
    #endregion

    protected TestCommand(CommandInfo info)
      : base(info.ItemId, info.Name, info.Description)
    {
      if(info != null)
      {
        m_commandNumber = info.CommandNumber;
        m_targetName = info.TargetName;
        m_commandName = info.CommandName;
        m_parameterString = info.ParameterString;
        m_continueOnFail = info.ContinueOnFail;
      }
      else
      {
        m_commandNumber = GeneralUtilities.InvalidInt;
        m_targetName = GeneralUtilities.InvalidString;
        m_commandName = GeneralUtilities.InvalidString;
        m_parameterString = GeneralUtilities.InvalidString;
        m_continueOnFail = false;
      }
      // The target type and storage option never come from CommandInfo; callers set them later
      // through SetCommandTargetType and SetDataStorageOption.
      m_commandTargetType = CommandTargetType.Empty;
      m_dataStorageOption = DataStorageOption.Empty;
    }

    protected TestCommand(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      const string VersionName = "TestCommandVersion";
      const string CommandNumberName = "CommandNumber";
      const string TargetNameName = "TargetName";
      const string CommandNameName = "CommandName";
      // The parameter string is stored under the key ParameterName; GetObjectData uses the same
      // key, and the two must change together.
      const string ParameterStringName = "ParameterName";
      const string ContinueOnFailName = "ContinueOnFail";
      const string CommandTargetTypeName = "CommandTargetType";
      const string DataStorageOptionName = "DataStorageOption";
      int version = info.GetInt32(VersionName);

      m_commandNumber = info.GetInt32(CommandNumberName);
      m_targetName = info.GetString(TargetNameName);
      m_commandName = info.GetString(CommandNameName);
      m_parameterString = info.GetString(ParameterStringName);
      m_continueOnFail = info.GetBoolean(ContinueOnFailName);
      m_commandTargetType = (CommandTargetType)info.GetValue(CommandTargetTypeName,
        typeof(CommandTargetType));
      m_dataStorageOption = (DataStorageOption)info.GetValue(
        DataStorageOptionName, typeof(DataStorageOption));
    }

    #region Public Properties
    public string CommandName
    {
      get { return m_commandName; }
      set
      {
        // Null and empty both become the invalid marker, so an empty command name cannot be
        // stored.
        if(!string.IsNullOrEmpty(value))
        {
          m_commandName = value;
        }
        else
        {
          m_commandName = GeneralUtilities.InvalidString;
        }
      }
    }

    public int CommandNumber
    {
      get { return m_commandNumber; }
      // Any int is accepted, since no range is checked.
      set { m_commandNumber = value; }
    }

    public bool ContinueOnFail
    {
      get { return m_continueOnFail; }
      set { m_continueOnFail = value; }
    }

    public string DataStorageOptionName
    {
      get { return m_dataStorageOption.Name; }
    }

    public string ParameterString
    {
      get { return m_parameterString; }
      set
      {
        if(!string.IsNullOrEmpty(value))
        {
          m_parameterString = value;
        }
        else
        {
          m_parameterString = GeneralUtilities.InvalidString;
        }
      }
    }

    public string TargetName
    {
      get { return m_targetName; }
      set
      {
        if(!string.IsNullOrEmpty(value))
        {
          m_targetName = value;
        }
        else
        {
          m_targetName = GeneralUtilities.InvalidString;
        }
      }
    }

    /// <summary>
    /// Returns the TargetTypeValue of the stored CommandTargetType, which is the Empty instance's
    /// value until a type is set.
    /// </summary>
    public TestCommandTargetType TargetType
    {
      get { return m_commandTargetType.TargetTypeValue; }
    }

    public void SetDataStorageOption(DataStorageOption storageOption)
    {
      if(storageOption != null)
      {
        m_dataStorageOption = storageOption;
      }
      else
      {
        m_dataStorageOption = DataStorageOption.Empty;
      }
    }

    public void SetCommandTargetType(CommandTargetType targetType)
    {
      if(targetType != null)
      {
        m_commandTargetType = targetType;
      }
      else
      {
        m_commandTargetType = CommandTargetType.Empty;
      }
    }
    #endregion

    #region Public Methods
    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      const string VersionName = "TestCommandVersion";
      const string CommandNumberName = "CommandNumber";
      const string TargetNameName = "TargetName";
      const string CommandNameName = "CommandName";
      const string ParameterStringName = "ParameterName";
      const string ContinueOnFailName = "ContinueOnFail";
      const string CommandTargetTypeName = "CommandTargetType";
      const string DataStorageOptionName = "DataStorageOption";
      // VERSION 1 is written under TestCommandVersion and read back by the serialization
      // constructor.
      info.AddValue(VersionName, VERSION);
      info.AddValue(CommandNumberName, m_commandNumber);
      info.AddValue(TargetNameName, m_targetName);
      info.AddValue(CommandNameName, m_commandName);
      info.AddValue(ParameterStringName, m_parameterString);
      info.AddValue(ContinueOnFailName, m_continueOnFail);
      info.AddValue(CommandTargetTypeName, m_commandTargetType);
      info.AddValue(DataStorageOptionName, m_dataStorageOption);
      base.GetObjectData(info, context);
    }
    #endregion
  }
}

/*
 * Hardware<T> is the abstract base for hardware items that hold versions of type T, adding a
 * hardware type to what VersionContainer<T> provides; Board is its concrete form for BoardVersion.
 * The constructors and the null-checked setter keep the hardware type non-null, falling back to
 * HardwareType.Empty, so the type properties can read it directly. Serialization writes a version
 * number and the hardware type before handing the rest to the base, and the serialization
 * constructor reads the same keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Security.Permissions;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
  [Serializable]
  public abstract class Hardware<T> : VersionContainer<T> where T : VersionedItem
  {
    #region Instance Fields
    /// <summary>
    /// This format number is written with each serialized object under HardwareVersion and read
    /// back on deserialization.
    /// </summary>
    private const int VERSION = 1;
    private HardwareType m_hardwareType;
    #endregion

    protected Hardware(int databaseId, string name, string description)
      : base(databaseId, name, description)
    {
      ClassName = "Hardware";
      m_hardwareType = HardwareType.Empty;
    }

    /// <summary>
    /// Copies the id, name and description from an ItemType into the main constructor.
    /// </summary>
    protected Hardware(ItemType hardwareInfo)
      : this(hardwareInfo.ItemId, hardwareInfo.Name, hardwareInfo.Description)
    {
    }

    protected Hardware(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      const string VersionName = "HardwareVersion";
      const string HardwareTypeName = "HardwareType";

      ClassName = "Hardware";
      int version = info.GetInt32(VersionName);
      m_hardwareType = (HardwareType)info.GetValue(HardwareTypeName, typeof(HardwareType));
    }
    #region Public Properties
    public string HardwareTypeDescription
    {
      get { return m_hardwareType.Description; }
    }

    public int HardwareTypeId
    {
      get { return m_hardwareType.ItemId; }
    }

    public string HardwareTypeName
    {
      get { return m_hardwareType.Name; }
    }
    #endregion

    #region Public Methods
    public virtual void SetHardwareType(HardwareType hardwareType)
    {
      if(hardwareType != null)
      {
        m_hardwareType = hardwareType;
      }
      else
      {
        m_hardwareType = HardwareType.Empty;
      }
    }

    /// <summary>
    /// Always replaces the type with a new HardwareType built from the three values, without the
    /// null fallback of the other overload.
    /// </summary>
    public virtual void SetHardwareType(int hardwareTypeDatabaseId, string hardwareTypeName, string hardwareTypeDescription)
    {
      m_hardwareType = new HardwareType(hardwareTypeDatabaseId, hardwareTypeName, hardwareTypeDescription);
    }
    #endregion

    #region Protected Methods
    protected override ValidationResult ValidateInternal()
    {
      const string Member = "Hardware";
      ValidationResult validationResult = new ValidationResult(Member, "A hardware item");
      ValidationResult result = base.ValidateInternal();
      if(result.IsInvalid)
      {
        ValidationResult.CombineResults(validationResult, result);
      }
      // The hardware type is validated as part of this item, so errors in the type appear in the
      // hardware's result.
      result = m_hardwareType.Validate();
      if(result.IsInvalid)
      {
        ValidationResult.CombineResults(validationResult, result);
      }

      return validationResult;
    }

    public override string ToString()
    {
      return Name;
    }
    #endregion

    #region Overrides
    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      const string VersionName = "HardwareVersion";
      const string HardwareTypeName = "HardwareType";
      info.AddValue(VersionName, VERSION);
      info.AddValue(HardwareTypeName, m_hardwareType);
      base.GetObjectData(info, context);
    }
    #endregion
  }

  [Serializable]
  public class Board : Hardware<BoardVersion>
  {
    #region Public Constructors
    public Board(ItemType hardwareInfo)
      : base(hardwareInfo)
    {
    }
    public Board(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Returns the ItemId of each version in the order Versions enumerates them, wrapped read-only
    /// so callers cannot change the list.
    /// </summary>
    public ReadOnlyCollection<int> GetVersionIds()
    {
      List<int> ids = new List<int>();
      foreach (BoardVersion boardVersion in Versions)
      {
        ids.Add(boardVersion.ItemId);
      }
      return new ReadOnlyCollection<int>(ids);
    }
    public Board Copy()
    {
      return GeneralUtilities.GetCopy(this);
    }
    #endregion
  }
}

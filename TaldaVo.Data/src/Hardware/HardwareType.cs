/*
 * Describes a kind of hardware item by its database id, name and description, with constructors
 * for raw values, an existing item type or serialized data.
 */
namespace TaldaVo.Data.Hardware;

using System;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;

[Serializable]
public class HardwareType : ItemType
{
    public HardwareType(int databaseId, string name, string description)
        : base(databaseId, name, description)
    {
    }

    /// <summary>
    /// Converts a general item type by copying its id, name and description.
    /// </summary>
    public HardwareType(
        ItemType itemType)
        : base(itemType.ItemId, itemType.Name, itemType.Description)
    {
    }

    public HardwareType(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    public HardwareType Copy()
    {
        return GeneralUtilities.GetCopy(this);
    }

    public override string ToString()
    {
        return this.Name;
    }

    /// <summary>
    /// Each read builds a new placeholder whose fields hold the invalid markers.
    /// </summary>
    public static HardwareType Empty => 
        new(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString);
}

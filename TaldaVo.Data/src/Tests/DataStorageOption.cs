/*
 * Serializable ItemType for data storage options that adds no state, only constructors, a
 * placeholder instance and a copy helper.
 */
using System;
using TaldaVo.Data.Base;
using System.Runtime.Serialization;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
    [Serializable()]
    public class DataStorageOption : ItemType
    {
        public DataStorageOption(int databaseId, string name, string description)
            : base(databaseId, name, description)
        {
        }

        /// <summary>
        /// Takes any ItemType's ItemId as the database id and keeps its name and description.
        /// </summary>
        public DataStorageOption(ItemType itemType)
            : this(itemType.ItemId, itemType.Name, itemType.Description)
        {
        }

        public DataStorageOption(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Each read builds a new placeholder from the invalid markers, so callers never share one
        /// instance.
        /// </summary>
        public static DataStorageOption Empty
        {
            get
            {
                return new DataStorageOption(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString);
            }
        }

        public DataStorageOption Copy()
        {
            return GeneralUtilities.GetCopy<DataStorageOption>(this);
        }
    }
}

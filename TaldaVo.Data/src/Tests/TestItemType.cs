/*
 * Gives the base ItemType a test-item form: it maps the item's name onto TestItemVariety, makes a
 * placeholder from invalid values, and copies itself.
 */
using System;
using System.Runtime.Serialization;
using TaldaVo.Data.Base;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
    [Serializable()]
    public class TestItemType : ItemType
    {
        public TestItemType(int databaseId, string name, string description) : base(databaseId, name, description) { }
        public TestItemType(ItemType itemType) : this(itemType.ItemId, itemType.Name, itemType.Description) { }
        public TestItemType(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public TestItemVariety TestItemTypeValue
        {
            get
            {
                try
                {
                    // Enum.Parse here is case-sensitive, so the name must match a member name
                    // exactly (or be a numeric string).
                    return (TestItemVariety)Enum.Parse(typeof(TestItemVariety), this.Name);
                }
                catch
                {
                    // A null name or one with no match falls back to Unknown.
                    return TestItemVariety.Unknown;
                }
            }
        }

        public static TestItemType Empty
        {
            // Each read builds a new instance.
            get
            {
                return new TestItemType(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString);
            }
        }

        public TestItemType Copy()
        {
            return GeneralUtilities.GetCopy<TestItemType>(this);
        }
    }
}

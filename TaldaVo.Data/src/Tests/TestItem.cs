/*
 * Extends ItemType with a TestItemType. The type starts as TestItemType.Empty and is replaced with
 * Empty whenever null is set, and TestItemTypeValue reads through it. The type is saved in binary
 * serialization under its own version entry. The XML reading and writing inherited from ItemType
 * do not include it.
 */
using System;
using System.Runtime.Serialization;

using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    [Serializable]
    public abstract class TestItem
        : ItemType
    {
        private const int VERSION = 1;

        public TestItem(int databaseId, string name, string description)
            :
            base(databaseId, name, description)
        {
            m_testItemType = TestItemType.Empty;
        }

        protected TestItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            int version = info.GetInt32("TestItemVersion");

            // The TestItemType is restored as an object and cast, so that type must itself be
            // serializable for this round trip.
            m_testItemType = (TestItemType)info.GetValue("TestItemType", typeof(TestItemType));
        }

        public TestItemVariety TestItemTypeValue
        {
            get
            {
                // The value is read through the held type, which the constructors and
                // SetTestItemType set to Empty rather than to null.
                return m_testItemType.TestItemTypeValue;
            }
        }

        public void SetTestItemType(TestItemType itemType)
        {
            if (itemType != null)
            {
                m_testItemType = itemType;
            }
            else
            {
                m_testItemType = TestItemType.Empty;
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("TestItemVersion", TestItem.VERSION);

            info.AddValue("TestItemType", m_testItemType);

            base.GetObjectData(info, context);
        }

        private TestItemType m_testItemType;
    }
}

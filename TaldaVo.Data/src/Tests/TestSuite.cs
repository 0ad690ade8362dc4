/*
 * Represents a test suite as a container of its versions plus the test item type it applies to. A
 * null item type is replaced by TestItemType.Empty, and the type is serialized with a format
 * number ahead of the container data.
 */
using System;
using System.Runtime.Serialization;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
	[Serializable]
	public class TestSuite : VersionContainer<TestSuiteVersion>
	{
		private const int VERSION = 1;

		private TestItemType m_testItemType;
		
		public TestSuite(int databaseId,  string name, string description) : base(databaseId, name, description)
		{
			ClassName = "TestSuite";

			m_testItemType = TestItemType.Empty;

		}

		/// <summary>
		/// Takes the id, name and description from an ItemType.
		/// </summary>
		public TestSuite(ItemType itemType) : this(itemType.ItemId, itemType.Name, itemType.Description)
		{
		}

		protected TestSuite(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The deserializing constructor skips the public one, so ClassName is set here as
			// well.
			ClassName = "TestSuite";

			int version;

			version = info.GetInt32("TestSuiteVersion");

			m_testItemType = (TestItemType) info.GetValue("TestSuiteItemType", typeof (TestItemType));

		}

		public void SetTestItemType(TestItemType testItemType)
		{
			if (testItemType != null)
			{
				m_testItemType = testItemType;
			}
			else
			{
				m_testItemType = TestItemType.Empty;
			}
		}

		public TestSuite Copy()
		{
			return GeneralUtilities.GetCopy(this);
		}

		public static TestSuite Empty
		{
			get { return new TestSuite(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString); }
		}

		/// <summary>
		/// Returns only Name.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("TestSuiteVersion", VERSION);
			
			info.AddValue("TestSuiteItemType", m_testItemType);

			base.GetObjectData(info, context);
		}
	}
}

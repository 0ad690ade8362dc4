/*
 * Maps data rows to TestSuiteVersion objects by naming the suite-version columns for the base
 * mapper and wrapping the mapped versioned item.
 */
using System.Data;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
	public class TestSuiteVersionMapper : VersionedItemMapper<TestSuiteVersion>
	{
		protected override string IdColumnName
		{
			get { return "TestSuiteVersionId"; }
		}

		protected override string DescriptionColumnName
		{
			get { return "TestSuiteVersionDescription"; }
		}

		protected override string NameColumnName
		{
			get { return "TestSuiteVersionName"; }
		}

		protected override string VersionColumnName
		{
			get { return "TestSuiteVersionNumber"; }
		}

		protected override string MappedClassName
		{
			get { return "TestSuiteVersion";}
		}

		public override TestSuiteVersion Read(DataRow row)
		{
			// A NULL TestSuiteVersionNumber yields InvalidInt through MapVersionData.
			return new TestSuiteVersion(MapVersionData(row));
		}
	}
}

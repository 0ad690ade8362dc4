/*
 * Maps a database row into a TestStep, giving the inherited ItemTypeMapper logic the TestStep
 * column names and class name.
 */
using System.Data;

using TaldaVo.Data.Base;



namespace TaldaVo.Data.Tests
{
    public class TestStepMapper : ItemTypeMapper<TestStep>
    {
        protected override string IdColumnName
        {
            get { return "TestStepId"; }
        }

        protected override string DescriptionColumnName
        {
            get { return "TestStepDescription"; }
        }

        protected override string NameColumnName
        {
            get { return "TestStepName"; }
        }

        protected override string MappedClassName
        {
            get { return "TestStep"; }
        }

        /// <summary>
        /// The TestStep is built only from the shared item data returned by MapItemData; this
        /// method reads no other column of the row.
        /// </summary>
        public override TestStep Read(DataRow row)
        {
            return new TestStep(MapItemData(row));
        }
    }
}

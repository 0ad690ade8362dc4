/*
 * Maps a data row to a TestItemType, reading the TestItemType-prefixed id, name and description
 * columns through ItemTypeMapper.MapItemData.
 */
using System;
using System.Data;
using TaldaVo.Data.Base;
namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Marked Serializable, though the class holds no fields of its own.
    /// </summary>
    [Serializable]
    public class TestItemTypeMapper : ItemTypeMapper<TestItemType>
    {
        protected override string IdColumnName { get { return "TestItemTypeId"; } }
        protected override string DescriptionColumnName { get { return "TestItemTypeDescription"; } }
        protected override string NameColumnName { get { return "TestItemTypeName"; } }
        protected override string MappedClassName { get { return "TestItemType"; } }

        public override TestItemType Read(DataRow row)
        {
            return new TestItemType(MapItemData(row));
        }
    }
}

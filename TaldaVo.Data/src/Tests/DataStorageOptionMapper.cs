/*
 * Maps a data row to a DataStorageOption by naming the id, name and description columns for the
 * ItemTypeMapper base; Read adds nothing beyond the mapped item data.
 */
using System.Data;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
  public class DataStorageOptionMapper : ItemTypeMapper<DataStorageOption>
  {
    #region Protected Properties
    protected override string IdColumnName
    {
      get { return "DataStorageOptionId"; }
    }

    protected override string DescriptionColumnName
    {
      get { return "DataStorageOptionDescription"; }
    }

    protected override string NameColumnName
    {
      get { return "DataStorageOptionName"; }
    }

    protected override string MappedClassName
    {
      get { return "DataStorageOption"; }
    }
    #endregion

    #region Public Methods
    public override DataStorageOption Read(DataRow row)
    {
      return new DataStorageOption(MapItemData(row));
    }
    #endregion
  }
}

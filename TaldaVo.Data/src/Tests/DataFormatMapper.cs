/*
 * Maps a data row to a DataFormat. The column name overrides tell the ItemTypeMapper base where
 * the id, name and description are, and Read adds the assembly name and data type.
 */
using System;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
  public class DataFormatMapper : ItemTypeMapper<DataFormat>
  {
    #region Protected Properties
    protected override string IdColumnName
    {
      get { return "DataFormatId"; }
    }

    protected override string DescriptionColumnName
    {
      get { return "DataFormatDescription"; }
    }

    protected override string NameColumnName
    {
      get { return "DataFormatName"; }
    }

    protected override string MappedClassName
    {
      get { return "DataFormat"; }
    }
    #endregion

    #region Public Methods
    public override DataFormat Read(System.Data.DataRow row)
    {
      DataFormat format = new DataFormat(MapItemData(row));
      // DBNull in either column becomes GeneralUtilities.InvalidString rather than a null string.
      string assembly = DBNull.Value == row["DataFormatAssembly"] ? GeneralUtilities.InvalidString : (string)row["DataFormatAssembly"];
      string dataType = DBNull.Value == row["DataFormatDataType"] ? GeneralUtilities.InvalidString : (string)row["DataFormatDataType"];

      format.AssemblyName = assembly;
      format.DataType = dataType;
      return format;
    }
    #endregion
  }
}

/*
 * Maps one data row to a Region, putting the invalid sentinels from GeneralUtilities in place of
 * any null column. A DataException raised during mapping is logged and then rethrown as a mapping
 * exception.
 */
using System;
using System.Data;
using TaldaVo.Data.Base;
using TaldaVo.Common;

namespace TaldaVo.Data.General
{
    /// <summary>
    /// Maps a data row to a Region object
    /// </summary>
    public class RegionMapper : ObjectMapperBase<Region>
    {
        public override Region Read(DataRow row)
        {
            try
            {
                Int32 id = DBNull.Value == row["RegionId"] ? GeneralUtilities.InvalidInt : (Int32)row["RegionId"];
                String name = DBNull.Value == row["RegionName"] ? GeneralUtilities.InvalidString : (String)row["RegionName"];
                String abbreviation = DBNull.Value == row["RegionAbbreviation"] ? GeneralUtilities.InvalidString : (String)row["RegionAbbreviation"];
                Region region = new Region(id, name, abbreviation);
                return region;
            }
            catch (System.Data.DataException ex)
            {
                // The wrapping exception is built first. The failure is then logged with the
                // original message, and the wrapper is thrown in place of the DataException.
                var exception = DataUtilities.CreateMappingException("Region", "RegionMapper", ex);
                CreateLogEntry(ErrorSeverity.Exception, "Read", ex.Message, Properties.Resources.MappingError);
                throw exception;
            }
        }
    }
}

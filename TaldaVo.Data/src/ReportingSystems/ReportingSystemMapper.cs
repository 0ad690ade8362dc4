/*
 * Builds a ReportingSystem from one data row. Location fields are read from the same row by a
 * LocationMapper, and then the id, description, serial and creation date columns are read. Each of
 * these four columns is replaced by a GeneralUtilities invalid-value constant when it holds
 * DBNull. A DataException raised while mapping is logged and rethrown as a
 * DatabaseMappingException.
 */
using System;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.ReportingSystems
{
    public class ReportingSystemMapper : ObjectMapperBase<ReportingSystem>
    {
        public override ReportingSystem Read(DataRow row)
        {
            try
            {
                LocationMapper locationMapper = new LocationMapper();
                // The row must carry the location columns as well as the reporting system columns.
                Location loc = locationMapper.Read(row);

                // Checking for DBNull first avoids an InvalidCastException; for example, a null
                // ReportingSystemId yields GeneralUtilities.InvalidInt.
                Int32 id = (DBNull.Value == row["ReportingSystemId"]) ? GeneralUtilities.InvalidInt : 
                                                                    (Int32)row["ReportingSystemId"];

                String description = (DBNull.Value == row["Description"]) ?
                                     GeneralUtilities.InvalidString : (String)row["Description"];

                // The SystemSerial column is passed as the MAC address argument, with
                // InvalidMacAddress used when it is null.
                String mac = (DBNull.Value == row["SystemSerial"]) ? GeneralUtilities.InvalidMacAddress :
                                                                       (String)row["SystemSerial"];

                DateTime creationDate = (DBNull.Value == row["CreationDate"]) ? GeneralUtilities.InvalidDate : 
                                                                                (DateTime)row["CreationDate"];

                ReportingSystem system = new ReportingSystem(id, mac, creationDate, description, loc);

                return system;
            }
            catch (DataException dex)
            {
                // The mapping exception is built from the caught DataException and the type and
                // mapper names; the entry is logged at Information severity before the throw.
                DatabaseMappingException exc = DataUtilities.CreateMappingException("ReportingSystem", 
                                                                            "ReportingSystemMapper", dex);
                CreateLogEntry(ErrorSeverity.Information, "Read", dex.Message, Resources.MappingError);

                throw exc;
            }
        }

    }
}

/*
 * Builds a QringSettings from one row by casting seven int columns that it reads by name. A
 * DataException raised while reading is logged as informational and replaced by a
 * DatabaseMappingException built by DataUtilities. Other exceptions, such as the
 * InvalidCastException raised when a column holds DBNull, are not caught.
 */
using System.Data;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;
using TaldaVo.Data.Hardware;

namespace TaldaVo.Data.General
{
    /// <summary>
    /// Loads a <see cref="QringSettings"/> from a <see cref="DataRow"/>.
    /// </summary>
    class QringSettingsMapper : ObjectMapperBase<QringSettings>
    {
        public override QringSettings Read(DataRow row)
        {
            try
            {
                int qringSettingsId = (int)row["QringSettingsId"];
                int reportingSystemId = (int)row["ReportingSystemId"];
                int hardwareVersionId = (int)row["HardwareVersionId"];
                int testTypeId = (int)row["TestTypeId"];
                int frequencyId = (int)row["FrequencyId"];
                int frequency = (int)row["Frequency"];
                int outputLevel = (int)row["OutputLevel"];

                return new QringSettings(qringSettingsId, reportingSystemId, hardwareVersionId,
                        testTypeId, frequencyId, frequency, outputLevel);
            }
            catch (DataException dataError)
            {
                // The mapping exception is created before the log entry is written and is thrown
                // after it.
                DatabaseMappingException exc = DataUtilities.CreateMappingException("QringSettings", "QringSettingsMapper", dataError);
                CreateLogEntry (ErrorSeverity.Informational, "Read", dataError.Message, Properties.Resources.MappingError);
                throw exc;
            }

        }
    }
}

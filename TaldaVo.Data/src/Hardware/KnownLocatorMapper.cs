using System.Data;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    ///     Encapsulates specific behavior to read a <see cref="KnownLocator" /> object from a data source.
    /// </summary>
    public class KnownLocatorMapper : ObjectMapperBase< KnownLocator >
    {
        #region Methods

        /// <summary>
        ///     Constructs an instance of <see cref="KnownLocator" /> using information from a <see cref="DataRow" />.
        /// </summary>
        /// <param name="row">
        ///     The data source contains information to construct an instance of a <see cref="KnownLocator" />.
        /// </param>
        /// <returns>
        ///     A <see cref="KnownLocator" /> instance which is the encapsulation of the KnownLocator
        ///     data in the data source.
        /// </returns>
        public override KnownLocator Read( DataRow row )
        {
            // Every column is cast directly, with no DBNull check. A null in any of them fails the
            // read instead of producing a sentinel.
            int locatorId, hardwareVersionId, knownLocatorId, knownAntennaId, goldHardwareVersionId;
            int locatorVersionId, antennaVersionId, reportingSystemId;
            string locatorSerial, antennaSerial;
            string hardwareVersionName;

            try
            {
                locatorId = ( int ) row[ "LocatorId" ];
                hardwareVersionId = ( int ) row[ "HardwareVersionId" ];
                knownLocatorId = ( int ) row[ "KnownLocatorId" ];
                knownAntennaId = ( int ) row[ "KnownAntennaId" ];
                goldHardwareVersionId = ( int ) row[ "GoldHardwareVersionId" ];
                hardwareVersionName = ( string ) row[ "HardwareVersionName" ];
                locatorVersionId = ( int ) row[ "LocatorVersionId" ];
                locatorSerial = ( string ) row[ "LocatorSerial" ];

                // The locator and the antenna are each built as KnownHardware, from their own id,
                // version id and serial columns.
                var locator = new KnownHardware( knownLocatorId, locatorVersionId, locatorSerial );

                antennaVersionId = ( int ) row[ "AntennaVersionId" ];
                antennaSerial = ( string ) row[ "AntennaSerial" ];

                var antenna = new KnownHardware( knownAntennaId, antennaVersionId, antennaSerial );

                reportingSystemId = ( int ) row[ "ReportingSystemId" ];

                return new KnownLocator( locatorId, hardwareVersionId, locator, antenna, goldHardwareVersionId,
                    hardwareVersionName, reportingSystemId );
            }
            catch( DataException dataEx )
            {
                // Only DataException is translated here. An InvalidCastException from a DBNull or
                // mistyped column passes through unlogged and unwrapped.
                DatabaseMappingException mappingException = DataUtilities.CreateMappingException( "KnownLocator",
                    "KnownLocatorMapper", dataEx );

                CreateLogEntry( ErrorSeverity.Warning, "Read", dataEx.Message, Resources.MappingError );
                // The mapping exception is thrown after logging, so callers still see the failure.
                throw mappingException;
            }
        }

        #endregion
    }
}

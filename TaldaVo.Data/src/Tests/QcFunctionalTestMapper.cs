using System;
using System.Data;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.Tests
{
    /// <summary> Encapsulates the behavior to read a QCFunctionalTest object from a data source. </summary>
    public class QcFunctionalTestMapper : MapperBase< QcFunctionalTest >
    {
        /// <summary>
        ///     Creates and initializes a new instance of the QcFunctionalTestMapper class.
        /// </summary>
        public QcFunctionalTestMapper() : base( "QcFunctionalTestMapper" )
        {
        }

        /// <summary>
        ///     Constructs an instance of a QCFunctionalTest object using information from a DataRecord.
        /// </summary>
        /// <param name="record">
        ///     The DataRecord object containing the information used to construct the QCFunctionalTest object.
        /// </param>
        /// <returns>
        ///     A QCFunctionalTest instance that was constructed using the information contained in the DataRecord object.
        /// </returns>
        protected override QcFunctionalTest Read( IDataRecord record )
        {
            // Measurement columns fall back to InvalidInt and the check-failed flags fall back to
            // 0. A null measurement therefore reads as absent, while a null flag reads as passed.
            int qcFunctionalTestId, qcFunctionalTestSuiteId;
            int minDepth, maxDepth, rotVariance, signStrength, rotVarCheckFailed, depthCheckFailed, signalStrCheckFailed;
            string frequency;

            try
            {
                qcFunctionalTestId = ( int ) record[ "Id" ];
                qcFunctionalTestSuiteId = ( int ) record[ "QcFunctionalTestSuiteId" ];
                minDepth = record[ "DepthMin_mm" ] != DBNull.Value
                               ? ( int ) record[ "DepthMin_mm" ]
                               : GeneralUtilities.InvalidInt;
                maxDepth = record[ "DepthMax_mm" ] != DBNull.Value
                               ? ( int ) record[ "DepthMax_mm" ]
                               : GeneralUtilities.InvalidInt;
                rotVariance = record[ "RotationalVariance_mm" ] != DBNull.Value
                                  ? ( int ) record[ "RotationalVariance_mm" ]
                                  : GeneralUtilities.InvalidInt;
                signStrength = record[ "SignalStrength" ] != DBNull.Value
                                   ? ( int ) record[ "SignalStrength" ]
                                   : GeneralUtilities.InvalidInt;
                // Frequency falls back to null, not InvalidString, unlike the other mappers.
                frequency = ( record[ "Frequency" ] != DBNull.Value ) ? ( string ) record[ "Frequency" ] : null;
                // Any nonzero value counts as failed. For example, 0 becomes false, and 1 or 2
                // become true.
                rotVarCheckFailed = record[ "RotationalVarCheckFailed" ] != DBNull.Value
                                        ? ( int ) record[ "RotationalVarCheckFailed" ]
                                        : 0;
                depthCheckFailed = record[ "DepthCheckFailed" ] != DBNull.Value
                                       ? ( int ) record[ "DepthCheckFailed" ]
                                       : 0;
                signalStrCheckFailed = record[ "SignalStrCheckFailed" ] != DBNull.Value
                                           ? ( int ) record[ "SignalStrCheckFailed" ]
                                           : 0;

                // The argument order passes the depth flag before the rotational flag, which
                // differs from the order in which they were read. Check the constructor's
                // parameter order before reordering these arguments.
                return new QcFunctionalTest( qcFunctionalTestId, qcFunctionalTestSuiteId, frequency, minDepth,
                    maxDepth, rotVariance, signStrength, depthCheckFailed == 0 ? false : true,
                    rotVarCheckFailed == 0 ? false : true, signalStrCheckFailed == 0 ? false : true );
            }
            catch( DataException dataEx )
            {
                DatabaseMappingException mappingException = DataUtilities.CreateMappingException(
                    "QcFunctionalTest", "QcFunctionalTestMapper", dataEx );

                CreateLogEntry( ErrorSeverity.Warning, "Read", dataEx.Message, Resources.MappingError );
                throw mappingException;
            }
        }
    }
}

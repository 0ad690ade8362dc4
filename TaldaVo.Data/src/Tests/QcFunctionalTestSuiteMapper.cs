using System;
using System.Data;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    ///     Encapsulates the behavior to read a QCFunctionalTestSuite object from a data source.
    /// </summary>
    public class QcFunctionalTestSuiteMapper : MapperBase< QcFunctionalTestSuite >
    {
        /// <summary>
        ///     Creates and initializes a new instance of the QcFunctionalTestSuiteMapper class.
        /// </summary>
        public QcFunctionalTestSuiteMapper() : base( "QcFunctionalTestSuiteMapper" )
        {
        }

        /// <summary>
        ///     Constructs an instance of a QCFunctionalTestSuite object using information from a DataRecord.
        /// </summary>
        /// <param name="record">
        ///     The DataRecord object containing the information used to construct the QCFunctionalTestSuite object.
        /// </param>
        /// <returns>
        ///     A QCFunctionalTestSuite instance that was constructed using the information contained in the DataRecord object.
        /// </returns>
        protected override QcFunctionalTestSuite Read( IDataRecord record )
        {
            // Id, inspector, serial and test date are required, and a DBNull in any of them throws
            // on the cast. Only Notes is optional.
            int id;
            string inspector, locatorSerial;
            DateTime testDate;
            string notes;

            try
            {
                id = ( int ) record[ "Id" ];
                inspector = ( string ) record[ "Inspector" ];
                locatorSerial = ( string ) record[ "LocatorSerial" ];
                testDate = ( DateTime ) record[ "TestDate" ];
                // Missing notes become an empty string rather than null or InvalidString.
                notes = record[ "Notes" ] != DBNull.Value ? ( string ) record[ "Notes" ] : "";


                return new QcFunctionalTestSuite( id, inspector, locatorSerial, testDate, notes );
            }
            catch( DataException dataEx )
            {
                // The exception and log are labelled with the single-test names, not the suite
                // names. The log therefore points at QcFunctionalTest for suite mapping failures.
                DatabaseMappingException mappingException = DataUtilities.CreateMappingException(
                    "QcFunctionalTest", "QcFunctionalTestMapper", dataEx );

                CreateLogEntry( ErrorSeverity.Warning, "Read", dataEx.Message, Resources.MappingError );
                throw mappingException;
            }
        }
    }
}

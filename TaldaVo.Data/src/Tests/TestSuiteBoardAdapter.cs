using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;

using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    ///     Encapsulates behavior for retrieving test suite boards.
    /// </summary>
    public class TestSuiteBoardAdapter : ObjectAdapterBase
    {
        /// <summary>
        ///     Creates and initializes an instance of the <see cref="TestSuiteBoardAdapter" /> class.
        /// </summary>
        /// <param name="connectionString">The connection string identifying the database.</param>
        public TestSuiteBoardAdapter( string connectionString ) : base( connectionString )
        {
        }

        /// <summary>
        ///     Gets the name of the command to be performed in the database.
        /// </summary>
        /// <value>The name of the command to be performed in the database.</value>
        protected override string CommandText
        {
            get { return "usp_GetTestSuiteBoards"; }
        }

        #region Methods

        /// <summary>
        ///     Retrieves a collection of the board version ids associated with a specific test suite version id.
        /// </summary>
        /// <param name="testSuiteVersionId">
        ///     The test suite version id which identifies the associated board version ids.
        /// </param>
        /// <returns>
        ///     A collection of the board version ids associated with the specified test suite version id.
        /// </returns>
        public ReadOnlyCollection< int > GetBoardVersionIdsForTestSuiteVersion( int testSuiteVersionId )
        {
            var retVal = new List< int >();

            // Filters the loaded results by test suite version. An unknown version yields an empty
            // collection.
            DataRow[] rows = ResultsTable.Select( "TestSuiteVersionId = " + testSuiteVersionId );

            foreach( DataRow row in rows )
            {
                // A null BoardVersionId is not skipped. It becomes InvalidInt and can appear once
                // in the returned list.
                int boardVersionId = row[ "BoardVersionId" ] == DBNull.Value
                                         ? GeneralUtilities.InvalidInt
                                         : ( int ) row[ "BoardVersionId" ];

                // Duplicates are removed while keeping first-seen order. Contains makes this
                // quadratic in the number of boards.
                if( !retVal.Contains( boardVersionId ) )
                {
                    retVal.Add( boardVersionId );
                }
            }

            return new ReadOnlyCollection< int >( retVal );
        }

        #endregion
    }
}

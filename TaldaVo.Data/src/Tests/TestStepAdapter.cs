using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Loads the steps of one test suite version; call Execute before GetTestSteps so ResultsTable
    /// holds the rows.
    /// </summary>
    public class TestStepAdapter : ObjectAdapterBase
    {
        #region Protected Members

        private readonly int m_testSuiteVersionId;

        #endregion

        #region Construction

        /// <summary>
        ///	Initializes a new instance of the <see cref="TestStepAdapter"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string used to read step information from the database.</param>
        /// <param name="testSuiteVersionId">The database id of the test suite version.</param>
        public TestStepAdapter( string connectionString, int testSuiteVersionId )
            : base( connectionString )
        {
            m_testSuiteVersionId = testSuiteVersionId;
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// The text of the command to run.
        /// </summary>
        protected override string CommandText
        {
            get { return "usp_GetTestSteps"; }
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// Constructs the collection of parameters to pass to the command.
        /// </summary>
        /// <param name="command">The command to which the parameters will be added.</param>
        /// <returns>The collection of parameters.</returns>
        protected override Collection<IDataParameter> GetParameters( IDbCommand command )
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();

            IDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = "TestSuiteVersionId";
            parameter.Value = m_testSuiteVersionId;
            parameters.Add( parameter );

            return parameters;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Converts the data retrieved from the database in to <see cref="TestStep"/> objects.
        /// </summary>
        /// <returns>A <see cref="ReadOnlyCollection{T}"/> containing <see cref="TestStep"/> objects.</returns>
        public ReadOnlyCollection<TestStep> GetTestSteps()
        {
            // Select() with no filter returns every row in the table's current order.
            DataRow[] rows = ResultsTable.Select();
            List<TestStep> steps = new List<TestStep>();

            TestStepMapper stepMapper = new TestStepMapper();
            TestItemTypeMapper testItemTypeMapper = new TestItemTypeMapper();

            foreach ( DataRow row in rows )
            {
                // Each row carries the step's own item columns and its test item type columns, so
                // two mappers read the same row.
                TestStep step = new TestStep( stepMapper.Read( row ) );

                // A null step number becomes InvalidInt, the same value a new TestStep starts
                // with.
                int stepNumber = ( DBNull.Value == row[ "StepNumber" ] ) ? GeneralUtilities.InvalidInt : ( int )row[ "StepNumber" ];
                // A null ContinueOnFail reads as false, so by default a failure stops the run.
                bool continueOnFail = ( DBNull.Value != row[ "ContinueOnFail" ] && ( bool )row[ "ContinueOnFail" ] );

                step.StepNumber = stepNumber;
                step.ContinueOnFail = continueOnFail;
                TestItemType testItemType = testItemTypeMapper.Read( row );
                step.SetTestItemType( testItemType );

                steps.Add( step );
            }

            return new ReadOnlyCollection<TestStep>( steps );
        }

        #endregion
    }
}

using System.Collections.ObjectModel;
using System.Data;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Encapsulates a mechanism for creating test suite result records. The
    /// primary key id from the created record is written back to the supplied
    /// object.
    /// </summary>
    public class TestSuiteResultWriter : ObjectWriterBase<TestSuiteResults>
    {
        /// <summary>
        /// Constructs and initializes a 
        /// <see cref="TestSuiteResultWriter"/>. The
        /// constructor requires one argument, the database connection
        /// string.
        /// </summary>
        /// <param name="connectionString">specifies the database connection
        /// string to use when connecting to and from the database.</param>
        public TestSuiteResultWriter (string connectionString) : 
            base (connectionString)
        {        
        }

        /// <summary>
        /// Specifies the stored procedure that will be used to execute the 
        /// update to the database.
        /// </summary>
        protected override string CommandText
        {
            get { return "usp_CreateTestSuiteResult"; }
        }

        /// <summary>
        /// Gets a collection containing the configured parameters for the
        /// stored procedure that creates new test suite result records.
        /// </summary>
        /// <param name="command">specifies the database command used for 
        /// retrieving the parameters from ( <see cref="IDataParameter"/>).</param>
        /// <param name="item">specifies the test suite result object as a source
        /// of information for specifying the parameter values.</param>
        /// <returns>
        /// A collection of database parameters <see cref="Collection<IDataParameter>"/>
        /// to be used when executing the stored procedure that will create
        /// new test suite result records.
        /// </returns>
        protected override Collection<IDataParameter> GetParameters
            (IDbCommand command, TestSuiteResults item)
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();

            // the id of the test suite version that was executed
            IDataParameter parameter = command.CreateParameter();
            // Parameter names must match the stored procedure's parameter names exactly; the set
            // of names and their values make up the contract with usp_CreateTestSuiteResult.
            parameter.ParameterName = "TestSuiteVersionId";
            parameter.Value = item.TestSuiteVersionId;
            parameters.Add(parameter);

            // supply the serial number of the instrument that executed the test
            parameter = command.CreateParameter();
            // This parameter is named as an id but receives the serial number string, so the
            // procedure is expected to resolve the hardware from the serial number.
            parameter.ParameterName = "KnownHardwareId";
            parameter.Value = item.KnownHardwareSerialNumber;
            parameters.Add(parameter);

            // the id of the reporting system that generated the results
            parameter = command.CreateParameter();
            parameter.ParameterName = "ReportingSystemId";
            parameter.Value = item.ReportingSystemId;
            parameters.Add(parameter);

            // the version of the application (the dll database id)
            parameter = command.CreateParameter();
            parameter.ParameterName = "TestApplicationVersionId";
            parameter.Value = item.ApplicationVersionId;
            parameters.Add(parameter);

            // the execution result of the test suite (pass/fail/term)
            parameter = command.CreateParameter();
            parameter.ParameterName = "TestResult";
            // The result is sent as the enumeration's name text rather than its numeric value, so
            // renaming an enumeration member changes what the database receives.
            parameter.Value = item.ExecutionResult.ToString();
            parameters.Add(parameter);

            // the time the test suite execution was initiated
            parameter = command.CreateParameter();
            parameter.ParameterName = "StartTime";
            parameter.Value = item.StartTime;
            parameters.Add(parameter);

            // the time the test suite execution completed
            parameter = command.CreateParameter();
            parameter.ParameterName = "EndTime";
            parameter.Value = item.EndTime;
            parameters.Add(parameter);

            // The free-text message accompanying the result; it is passed as held, with no
            // substitution when it is null.
            parameter = command.CreateParameter();
            parameter.ParameterName = "Message";
            parameter.Value = item.Message;
            parameters.Add(parameter);

            // The base writer runs the procedure with these parameters and writes the created
            // primary key back into the item.
            return parameters;
        }
    }
}

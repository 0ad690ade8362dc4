using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Runtime.Serialization;
using System.Security.Permissions;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Encapsulates the normal result of completing a test step, including information
    /// about the step and specific information 
    /// </summary>
    [System.Serializable]
    public class TestStepResults : TestResultsBase
    {
        //
        // version 1 - 1/29/2009
        //
        private const int VERSION = 1; // add this as an item to the
                                       // collected serializeable information

        // the command execution result from every measurement performed
        // during the execution of the step
        private readonly List<CommandExecutionResult> m_measurementResults;
        // the test step whose execution produced the step result
        private readonly TestStep m_testStep;

        /// <summary>
        /// Constructs a new instance of the <see cref="TestStepResults"/>.
        /// The class requires a database identifier and the step that was
        /// executed to produce the result.
        /// </summary>
        /// <param name="databaseId">specifies the database identifier for
        /// the instance of the result set.</param>
        /// <param name="step">specifies the step that produced the result set.</param>
        public TestStepResults(int databaseId, TestStep step) :
            base(databaseId)
        {
            // The step is stored without a null check, unlike the suite in TestSuiteResults.
            m_testStep = step;           
            m_measurementResults = new List<CommandExecutionResult>();
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="TestStepResults"/>
        /// class from a serialized stream.  This constructor allows the class
        /// to implement the <see cref="ISerializable"/> interface.
        /// The constructor is called by the .NET serialization infrastructure
        /// when an instance of the an instance of <see cref="TestStepResults"/>
        /// is created from a stream.
        /// </summary>
        /// <param name="info">specifies the serialization information that is
        /// stored in the serialization stream</param>
        /// <param name="context">specifies the streaming context associated
        ///  with the serialization</param>
        protected TestStepResults(SerializationInfo info, StreamingContext context) :
            base (info, context)
        {
            int version = info.GetInt32("TestStepResultsVersion");
            m_testStep = (TestStep)info.GetValue("TestStep", typeof(TestStep));
            m_measurementResults = (List<CommandExecutionResult>)info.GetValue("MeasurementResults",
                typeof(List<CommandExecutionResult>));
        }

        /// <summary>
        /// Gets a read only collection of the measurement results performed
        /// during the step execution.
        /// </summary>
        public ReadOnlyCollection<CommandExecutionResult> MeasurementResults
        {
            get { return new ReadOnlyCollection<CommandExecutionResult>(m_measurementResults); }
        }

        /// <summary>
        /// Adds a measurement result to the current test step results.
        /// </summary>
        /// <param name="result">specifies the result of a measurement that is 
        /// to be added to the previous results.</param>
        public void AddMeasurementResult (MeasurementResult result)
        {
            // Null results are ignored without an error.
            if (result != null)
            {
                m_measurementResults.Add(result);
                // The step's overall result and timing follow each added measurement, so
                // measurements must be added through this method.
                UpdateResult(result); // update the step result to match
                                      // the overall measurement and the
                                      // time values
            }
        }

        /// <summary>
        /// Produces a new instance of the <see cref="TestStepResults"/>
        /// and initializes all exported members to match the current
        /// instance.
        /// </summary>
        /// <returns>
        /// a copy of the test step results <see cref="TestStepResults"/>.
        /// </returns>
        public TestStepResults Copy()
        {
            // Copies through serialization, so the step and every measurement result are
            // duplicated as well.
            return GeneralUtilities.GetCopy<TestStepResults>(this);
        }

        /// <summary>
        /// Populates the information contained in the current instance into
        /// the supplied serialization information object - picked up when 
        /// the object is actually serialized.
        /// </summary> 
        /// <param name="info">specifies the serialization information that
        /// that is to contain the information contained in the current
        /// instance.</param>
        /// <param name="context">specifies the current streaming context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // add the version
            info.AddValue("TestStepResultsVersion", VERSION);
            // These keys must match those read in the serialization constructor.
            info.AddValue("TestStep", m_testStep);
            info.AddValue("MeasurementResults", m_measurementResults);
            base.GetObjectData(info, context);
        }
    }
}

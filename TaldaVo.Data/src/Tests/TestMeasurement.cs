using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data;
using TaldaVo.Data.Base;
using TaldaVo.Data.Hardware;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// An abstract test step class containing the underlying attributes associated with all measurement steps.
    /// </summary>
    [Serializable]
    public abstract class TestMeasurement : StepCommand
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TestMeasurement class containing the specified step information.
        /// </summary>
        /// <param name="commandInfo">The underlying attributes of the command.</param>
        protected TestMeasurement(CommandInfo commandInfo)
            : base(commandInfo)
        {
            // Starts as Empty rather than null, so the acquisition getters never dereference a
            // null type.
            m_acquisitionType = MeasurementAcquisitionType.Empty;
            // Expected results are keyed by Name, so two results with the same name cannot be
            // stored.
            m_expectedResults = new Dictionary<string, ExpectedResult>();
        }

        /// <summary>
        /// Initializes a new instance of the TestMeasurement class with the specified serialization information.
        /// </summary>
        /// <param name="info">A System.Runtime.Serialization.SerializationInfo object representing all of the serialized information.</param>
        /// <param name="context">A System.Runtime.Serialization.StreamingContect object representing the current context.</param>
        protected TestMeasurement(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Deserialize the version number.
            int databaseMeasurementVersion = info.GetInt32("MeasurementVersion");

            // Deserialize data.
            m_acquisitionType = (MeasurementAcquisitionType)info.GetValue("AcquisitionType", typeof(MeasurementAcquisitionType));
            m_expectedResults = (Dictionary<string, ExpectedResult>)info.GetValue("ExpectedResults", typeof(Dictionary<string, ExpectedResult>));
        }

        #endregion

        /// <summary>
        /// Gets the measurement acquisition method.
        /// </summary>
        public MeasurementAcquisitionMethod AcquisitionMethod
        {
            // Returns the method of the Empty type until SetAcquisitionType is called.
            get { return m_acquisitionType.AcquisitionMethod; }
        }
        
        /// <summary>
        /// Gets the measurement acquisition description.
        /// </summary>
        public string AcquisitionTypeDescription
        {
            get { return m_acquisitionType.Description; }
        }

        /// <summary>
        /// Gets the database item ID of the measurement acquisition type.
        /// </summary>
        public int AcquisitionTypeId
        {
            get { return m_acquisitionType.ItemId; }
        }

        /// <summary>
        /// Gets the measurement acquisition name.
        /// </summary>
        public string AcquisitionTypeName
        {
            get { return m_acquisitionType.Name; }
        }

        /// <summary>
        /// Gets the list of expected results.
        /// </summary>
        public ReadOnlyCollection<ExpectedResult> ExpectedResults
        {
            // Returns a snapshot array in the dictionary's enumeration order; later additions do
            // not appear in it.
            get
            {
                // Create the collection.
                ExpectedResult[] results = new ExpectedResult[m_expectedResults.Values.Count];

                // Copy items from the dictionary.
                Dictionary<string, ExpectedResult>.ValueCollection valueCollection = m_expectedResults.Values;
                // An empty dictionary gives an empty read-only collection, not null.
                if (valueCollection.Count > 0)
                {
                    valueCollection.CopyTo(results, 0);
                }

                return new ReadOnlyCollection<ExpectedResult>(results);
            }
        }

        /// <summary>
        /// A method to set the measurement acquisition method.
        /// </summary>
        /// <param name="acquisitionType">The method in which the measurement results can be downloaded.</param>
        public void SetAcquisitionType(MeasurementAcquisitionType acquisitionType)
        {
            // Passing null resets the type to Empty, which keeps the field from ever holding null.
            if (null != acquisitionType)
            {
                m_acquisitionType = acquisitionType;
            }
            else
            {
                m_acquisitionType = MeasurementAcquisitionType.Empty;
            }
        }
        
        /// <summary>
        /// A method to add expected result to the specific measurement test step.
        /// </summary>
        /// <param name="expectedResult">The expected result to be added.</param>
        public void AddExpectedResult(ExpectedResult expectedResult)
        {
            // Check input.
            GeneralUtilities.VerifyNotNull(expectedResult, "expectedResult", LoggingLibrary.Hardware);

            // Add the result.
            string key = expectedResult.Name;
            // A null Name would make ContainsKey throw ArgumentNullException.
            if (false == m_expectedResults.ContainsKey(key))
            {
                m_expectedResults.Add(key, expectedResult);
            }
            else
            {
                // Throw an exception and log a message..
                ArgumentException argumentException;
                string message = "Attempted to add duplicate expected result " + expectedResult.Name + " to measurement " + this.Name;
                argumentException = new ArgumentException(message, "expectedResult");

                // The duplicate is logged at Debug severity before the ArgumentException is thrown
                // to the caller.
                CreateLogEntry(ErrorSeverity.Debug, "AddExpectedResult", message, message);
                throw argumentException;
            }
        }

        /// <summary>
        /// A method to populate and object with data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Data version.
            info.AddValue("MeasurementVersion", VERSION);

            // Serialize data.
            info.AddValue("AcquisitionType", m_acquisitionType);
            // The expected results are serialized as a single dictionary, so each ExpectedResult
            // must be serializable as well.
            info.AddValue("ExpectedResults", m_expectedResults);

            // Serialize base items.
            base.GetObjectData(info, context);
        }

        #region Private members

        /// <summary>
        /// The version of the class used in the serialization file.
        /// </summary>
        private const int VERSION = 1;

        /// <summary>
        /// A dictionary of expected results, keyed by string.
        /// </summary>
        private readonly Dictionary<string, ExpectedResult> m_expectedResults;

        /// <summary>
        /// The way in this the measurement result will be made available from the host hardware.
        /// </summary>
        private MeasurementAcquisitionType m_acquisitionType;

        #endregion
    }
}

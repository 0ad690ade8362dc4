using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// An entity that represents every attribute associated with a suite of QC functional tests.
    /// </summary>
    [Serializable]
    public class QcFunctionalTestSuite : DatabaseItem
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the QcFunctionalTestSuite class.
        /// </summary>
        /// <param name="databaseId">The database ID of the object.</param>
        /// <param name="inspectorName">The name of the inspector who performed the test.</param>
        /// <param name="serialNum">The serial number of the locator on which the test suite was performed.</param>
        /// <param name="dateTested">The date in which the suite of QC functional tests was performed.</param>
        /// <param name="notes">Notes associated with the the test suite.</param>
        public QcFunctionalTestSuite(int databaseId, string inspectorName, string serialNum, DateTime dateTested, string notes)
            : base(databaseId)
        {
            // Serialization information.
            ClassName = "QcFunctionalTestSuite";

            // Initialize data.
            m_inspector = inspectorName;
            // The test dictionary is keyed by frequency string, so each frequency holds at most
            // one test.
            m_datePerformed = dateTested;
            m_tests = new Dictionary<string, QcFunctionalTest>();
            m_locatorSerial = serialNum;
            m_notes = notes;
        }

        /// <summary>
        /// Initializes a new instance of the QcFunctionalTestSuite class with serialized data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        public QcFunctionalTestSuite(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Serialization information.
            ClassName = "QcFunctionalTestSuite";

            // Deserialize class version number.
            double testVersion = info.GetDouble("QcFunctionalTestSuiteVersion");

            // Deserialize data.
            m_tests = (Dictionary<String, QcFunctionalTest>)info.GetValue("QcFunctionalTests", typeof(Dictionary<String, QcFunctionalTest>));
            // The field names read here must match those written in GetObjectData exactly; a
            // renamed key throws SerializationException during deserialization.
            m_locatorSerial = (string)info.GetValue("LocatorSerial", typeof(string));
            m_inspector = (string)info.GetValue("Inspector", typeof(string));
            m_datePerformed = (DateTime)info.GetValue("TestDate", typeof(DateTime));
            m_notes = (string)info.GetValue("Notes", typeof(string));
        }

        #endregion

        /// <summary>
        /// Gets the inspector who performed the test.
        /// </summary>
        public string Inspector
        {
            get { return m_inspector; }
        }

        /// <summary>
        /// Gets the serial number of the locator on which the test was performed.
        /// </summary>
        public string LocatorSerialNumber
        {
            get { return m_locatorSerial; }
        }

        /// <summary>
        /// Gets the ID of the test result.
        /// </summary>
        public int QcFunctionalTestSuiteId
        {
            // This is the base ItemId; it is the same ID that tests in this suite use as their
            // parent suite ID.
            get { return ItemId; }
        }

        /// <summary>
        /// Gets the date the test suite was performed.
        /// </summary>
        public DateTime TestDate
        {
            get { return m_datePerformed; }
        }

        /// <summary>
        /// Gets and sets the notes to be logged with the test.
        /// </summary>
        public string Notes
        {
            get { return m_notes; }
            set { m_notes = value; }
        }
        
        /// <summary>
        /// A method to retrieve the functional test results for a particular frequency.
        /// </summary>
        /// <param name="frequency">The antenna frequency.</param>
        /// <returns>A QcFunctionalTest object representing the check performed for the given frequency.</returns>
        public QcFunctionalTest GetFunctionalTestResults(string frequency)
        {
            // Try to find the object.
            QcFunctionalTest test = null;
            // Reading a frequency that is missing has a side effect: an empty test is created and
            // added to the suite.
            try
            {
                // A null frequency throws ArgumentNullException, which this catch does not handle.
                test = m_tests[frequency];
            }
            catch (KeyNotFoundException)
            {
                // Create an empty test and add it to the collection.
                test = new QcFunctionalTest(GeneralUtilities.InvalidInt, ItemId, frequency, 0, 0, 0, 0, false, false, false);
                // The placeholder has InvalidInt as its ID and all measurements and failure flags
                // set to zero or false.
                AddQcFunctionalTest(test);
            }

            return test;
        }

        /// <summary>
        /// A method to set the test values of a particular frequency check.
        /// </summary>
        /// <param name="frequency">The frequency that the test was performed at.</param>
        /// <param name="depthMin_mm">The minimum measured depth of the gold standard.</param>
        /// <param name="depthMax_mm">The maximum measured depth of the gold standard.</param>
        /// <param name="rotationalVariance_mm">The difference between the minimum and maximum measured depths of the gold standard.</param>
        /// <param name="signalStrength">The signal strength reported o the locator.</param>
        /// <param name="depthCheckFailed">This flag is true if the depth test result was calculated to be out of the allowable range.</param>
        /// <param name="rotationalVarCheckFailed">This flag is true if the rotational variance test result was calculated to be out of the allowable range.</param>
        /// <param name="signalStrCheckFailed">This flag is true if the signal strength test result was not found in the allowable signal strengths for that frequency.</param>
        /// <returns>A QcFunctionalTest object containing the selected results.</returns>
        public QcFunctionalTest SetQcFunctionalTestData(string frequency, int depthMin_mm, int depthMax_mm, int rotationalVariance_mm, int signalStrength, bool depthCheckFailed, bool rotationalVarCheckFailed, bool signalStrCheckFailed)
        {
            // Get the previous test to extract the ID value.
            QcFunctionalTest previousTest = null;

            // The previous test is removed so its replacement can be added without tripping the
            // duplicate check in AddQcFunctionalTest.
            try
            {
                // Only the ID of the old test is kept, so overwriting a frequency updates the same
                // database row rather than creating a second one.
                previousTest = m_tests[frequency];
                m_tests.Remove(frequency);
            }
            catch (KeyNotFoundException) {/* Do nothing */}

            // Create a test with the specified results.
            QcFunctionalTest test = new QcFunctionalTest((previousTest == null) ? GeneralUtilities.InvalidInt : previousTest.QcFunctionalTestId, ItemId, frequency, depthMin_mm, depthMax_mm, rotationalVariance_mm, signalStrength, depthCheckFailed, rotationalVarCheckFailed, signalStrCheckFailed);

            // Add the object to the collection.
            AddQcFunctionalTest(test);
            
            // Return the test.
            return test;
        }

        /// <summary>
        /// A method to add QC functional tests to the collection.
        /// </summary>
        /// <param name="test">The test to be added.</param>
        public void AddQcFunctionalTest(QcFunctionalTest test)
        {
            // Check for nulls.
            GeneralUtilities.VerifyNotNull(test, "QcFunctionalTest", LoggingLibrary.Hardware);

            // Add the test.
            if (false == m_tests.ContainsKey(test.Frequency))
            {
                // A frequency key that already exists is rejected rather than replaced; use
                // SetQcFunctionalTestData to overwrite a frequency.
                m_tests.Add(test.Frequency, test);
            }
            else
            {
                // Throw an exception and log a message..
                InvalidOperationException ioException;
                string message = string.Format("Attempted to add duplicate frequency QcFunctionalTest {0} to QcFunctionalTestSuite {1}.", test.Frequency, ItemId);
                ioException = new InvalidOperationException(message);

                // The duplicate is logged at Debug severity before the exception is thrown to the
                // caller.
                CreateLogEntry(ErrorSeverity.Debug, "AddQcFunctionalTest", message, message);
                throw ioException;
            }
        }

        /// <summary>
        /// A method to serialize QC functional tests.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Data version.
            info.AddValue("QcFunctionalTestSuiteVersion", VERSION);

            // Serialize data.
            info.AddValue("QcFunctionalTests", m_tests);
            // Note that VERSION is a float and is stored as a float, while the constructor reads
            // it back with GetDouble.
            info.AddValue("LocatorSerial", m_locatorSerial);
            info.AddValue("TestDate", m_datePerformed);
            info.AddValue("Inspector", m_inspector);
            info.AddValue("Notes", m_notes);

            // Serialize base items.
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Gets a typed deep copy of the current class instance.
        /// </summary>
        /// <returns>A typed deep copy of the current class instance.</returns>
        public QcFunctionalTestSuite Copy()
        {
            // GetCopy returns a copy of this suite together with its dictionary of tests.
            return GeneralUtilities.GetCopy<QcFunctionalTestSuite>(this);
        }

        #region Private memebers

        /// <summary>
        /// A dictionary containing QC functional tests performed keyed by frequency.
        /// </summary>
        private readonly Dictionary<string, QcFunctionalTest> m_tests;

        /// <summary>
        /// The serial number of the locator tested.
        /// </summary>
        private readonly string m_locatorSerial;

        /// <summary>
        /// The inspector who performed the tests.
        /// </summary>
        private readonly string m_inspector;

        /// <summary>
        /// The data in which the tests were performed.
        /// </summary>
        private readonly DateTime m_datePerformed;

        /// <summary>
        /// Notes associated with the test results.
        /// </summary>
        private string m_notes;

        /// <summary>
        /// The version of the class used in the serialization file.
        /// </summary>
        private const float VERSION = 1.0f;

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Runtime.Serialization;
using System.Security.Permissions;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Hardware;
using TaldaVo.Data.ReportingSystems;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Encapsulates a collection of information that pertains to a test suite
    /// execution.
    /// </summary>
    [Serializable()]
    public class TestSuiteResults : TestResultsBase
    {
        //
        // version 1 - 1/28/2009
        //
        private const int VERSION = 1; // add this as an item to the
                                       // collected serializeable information

        // the known hardware device that the test suite executed on
        private readonly KnownHardware m_knownHardware;
        // a collection of the execution results from every programming command 
        // that was executed during the test
        private readonly List<CommandExecutionResult> m_programmingCommandResults;
        // a collection of the results from test steps as the test suite was executing
        private readonly List<TestStepResults> m_stepResults;
        // the test suite that was executed to produce the set of results
        private readonly TestSuite m_suite;
        // the current reporting system
        private readonly ReportingSystem m_systemInformation;
        // id from the test application version table
        private int m_applicationVersionId;
        // database Id from suite version table
        private int m_testSuiteVersionId;
        /// <summary>
        /// Constructs and initializes a new instance of the 
        /// <see cref="TestSuiteResults"/>. The suite and system information
        /// are required arguments, specified as null,
        /// they will cause a 
        /// <see cref="ArgumentNullException"/> to be thrown.
        /// </summary>
        /// <param name="databaseId">specifies the database identifier for the 
        /// current instance</param>
        /// <param name="suite">the definition of the suite used to produce the
        /// test results</param>
        /// <param name="systemInformation">specifies the system information
        /// for the reporting system</param>
        public TestSuiteResults(int databaseId, TestSuite suite,
            ReportingSystem systemInformation) : base (databaseId)
        {
            // Suite and system information are dereferenced by TestName, ReportingSystemId and
            // validation, so they are checked here rather than at first use.
            GeneralUtilities.VerifyNotNull(suite, "suite", 
                LoggingLibrary.Data);
            GeneralUtilities.VerifyNotNull(systemInformation, "systemInformation",
                LoggingLibrary.Data);

            ClassName = "TestSuiteResults";
            m_suite = suite;
            m_systemInformation = systemInformation;
            m_programmingCommandResults = new List<CommandExecutionResult>();
            m_stepResults = new List<TestStepResults>();
            // Both ids start as the invalid marker until a caller assigns them; the writer sends
            // whatever is held, so they should be set before the record is created.
            m_testSuiteVersionId = GeneralUtilities.InvalidInt;
            m_applicationVersionId = GeneralUtilities.InvalidInt;
            // Starts from the empty hardware placeholder, so the KnownHardware setters below
            // change this instance's own hardware object and never touch a shared one.
            m_knownHardware = KnownHardware.Empty;
        }

        /// <summary>
        /// Constructs and initializes a new instance of the 
        /// <see cref="TestSuiteResults"/> from a serialized data stream.
        /// This constructor is provided because the class implements the
        /// <see cref="ISerializable"/> interface. The constructor is invoked by
        /// the .NET serialization infrastructure when an instance of 
        /// <see cref="TestSuiteResults"/> is being created
        /// from a previously serialized object.
        /// </summary>
        /// <param name="info">the serialization information used to create the 
        /// object</param>
        /// <param name="context">the serialization context </param>
        public TestSuiteResults(SerializationInfo info, StreamingContext context) :
            base (info, context)
        {
            ClassName = "TestSuiteResults";
            // The version is read for future format changes; version 1 is the only layout written
            // by GetObjectData, so it is not yet branched on.
            int version = info.GetInt32("TestSuiteResultsVersion");

            // Every key read here must match a key written in GetObjectData; a missing key makes
            // deserialization throw.
            m_suite = (TestSuite)info.GetValue("TestSuite", typeof(TestSuite));
            m_systemInformation = (ReportingSystem)info.GetValue("SystemInformation",
                typeof(ReportingSystem));
            m_programmingCommandResults = (List<CommandExecutionResult>)info.
                GetValue("ProgrammingCommandResults",
                typeof(List<CommandExecutionResult>));
            m_stepResults = (List<TestStepResults>)info.GetValue("StepResults",
                typeof(List<TestStepResults>));
            m_knownHardware = (KnownHardware)info.GetValue("KnownHardware",
                typeof(KnownHardware));

            m_testSuiteVersionId = info.GetInt32("TestSuiteVersionId");
            m_applicationVersionId = info.GetInt32("ApplicationVersionId");
        }

        /// <summary>
        /// Gets or Sets the database id of the test applciation
        /// responsible for generating the test results.
        /// </summary>
        public int ApplicationVersionId
        {
            get { return m_applicationVersionId; }
            set { m_applicationVersionId = value; }
        }

        /// <summary>
        /// Gets or sets the database identifier of the known hardware device
        /// that the test suite executed on.
        /// </summary>
        public int KnownHardwareId
        {
            get { return m_knownHardware.ItemId; }
            // Setting the id writes into the held hardware object, which is readonly as a
            // reference but mutable in its contents.
            set { m_knownHardware.ItemId = value; }
        }

        /// <summary>
        /// Gets or sets the database identifier of the device version of
        /// the known hardware that the test suite executed upon.
        /// </summary>
        public int KnownHardwareDeviceVersionId
        {
            get { return m_knownHardware.DeviceVersionId; }
            set { m_knownHardware.DeviceVersionId = value; }
        }

        /// <summary>
        /// Gets or sets the serial number of the known hardware device
        /// that the test suite executed upon.
        /// </summary>
        public string KnownHardwareSerialNumber
        {
            get { return m_knownHardware.SerialNumber; }
            set { m_knownHardware.SerialNumber = value; }
        }

        /// <summary>
        /// Gets the name of the company that supplied the system that was 
        /// used to execute the test suite.
        /// </summary>
        public string SystemCompanyName
        {
            get { return m_systemInformation.CompanyName; }
        }

        /// <summary>
        /// Gets the name of the city that was labeled on the system that executed 
        /// the test suite.
        /// </summary>
        public string SystemCityName
        {
            get { return m_systemInformation.CityName; }
        }

        /// <summary>
        /// Gets the name of the suite that was executed.
        /// </summary>
        public string TestName
        {
            get { return m_suite.Name; }
        }

        /// <summary>
        /// Gets or sets the Id of the test suite version that was executed
        /// to produce these results.
        /// </summary>
        public int TestSuiteVersionId
        {
            get { return m_testSuiteVersionId; }
            set { m_testSuiteVersionId = value; }
        }

        /// <summary>
        /// Gets the database identifier of the reporting system that
        /// generated these results
        /// </summary>
        public int ReportingSystemId
        {
            get { return m_systemInformation.ItemId; }
        }

        /// <summary>
        /// Gets a read only collection of command execution results from the
        /// startup and shutdown commands (programming).
        /// </summary>
        public ReadOnlyCollection<CommandExecutionResult>
            ProgrammingCommandResults
        {
            // Each call wraps the live list in a new read-only view, so callers see later
            // additions but cannot add directly and bypass UpdateResult.
            get
            {
                return new ReadOnlyCollection<CommandExecutionResult>
                    (m_programmingCommandResults);
            }
        }

        /// <summary>
        /// Gets a read only collection of test step results that were
        /// produced by the execution of the test suite.
        /// </summary>
        public ReadOnlyCollection<TestStepResults> StepResults
        {
            get
            {
                return new ReadOnlyCollection<TestStepResults>(m_stepResults);
            }
        }

        /// <summary>
        /// Produces and returns a deep copy of the current test suite results
        /// </summary>
        /// <returns>
        /// a deep copy of the test suite results <see cref="TestSuiteResults"/>
        /// </returns>
        public TestSuiteResults Copy()
        {
            // The copy goes through the serialization round trip, so it includes every value
            // written in GetObjectData and the base class.
            return GeneralUtilities.GetCopy<TestSuiteResults>(this);
        }

        /// <summary>
        /// Adds the test step results to the current suite results.
        /// </summary>
        /// <param name="result">specifies the test step result to add
        /// to the collection of test step results contained in the current
        /// instance</param>
        public void AddStepResult (TestStepResults result)
        {
            // Null results are ignored without an error, so they never enter the list or affect
            // the overall result.
            if (result != null)
            {
                m_stepResults.Add(result);
                // Adding a result also folds its outcome and timing into the suite's overall
                // result, so results must be added through this method.
                UpdateResult(result); // update the basis result 
                                      // and timing information
            }
        }

        /// <summary>
        /// Adds the programming command result to the current test suite
        /// result instance.
        /// </summary>
        /// <param name="result">specifies the programming command result
        /// that is being added to the collection of results contained
        /// in the current instance</param>
        public void AddProgrammingCommandResult(CommandExecutionResult result)
        {
            if (result != null)
            {
                m_programmingCommandResults.Add(result);
                UpdateResult(result); // update the basis result and 
                                      // timing information

            }
        }

        /// <summary>
        /// Validates the state of the test suite result object to ensure
        /// that it meets all required constraints.
        /// </summary>
        /// <returns>
        /// a <see cref="ValidationResult"/> that defines whether or not the
        /// object is in a state that meets all required invariants.
        /// </returns>
        protected override ValidationResult ValidateInternal()
        {
            // Invalid parts are merged into one result, so a single call reports every failure
            // rather than stopping at the first.
            ValidationResult results = new ValidationResult(ClassName,
                "The results from executing a test suite.");

            // determine if the suite definition is valid
            ValidationResult suiteResults = m_suite.Validate();
            if (suiteResults.IsInvalid)
            {
                ValidationResult.CombineResults(results, suiteResults);
            }

            // determine if the system information is valid
            suiteResults = m_systemInformation.Validate();
            if (suiteResults.IsInvalid)
            {
                ValidationResult.CombineResults(results, suiteResults);
            }

            // validate all programming command results in the collection
            int count = m_programmingCommandResults.Count;
            // Only programming command results are checked here; step results are not validated by
            // this method.
            for (int i = 0; i < count; i++)
            {
                CommandExecutionResult result = m_programmingCommandResults[i];
                suiteResults = result.Validate();
                if (suiteResults.IsInvalid)
                {
                    ValidationResult.CombineResults(results, suiteResults);
                }
            }
            return results;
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
            // Add the version      
            info.AddValue("TestSuiteResultsVersion", VERSION);
            // Keys written here are read back by the serialization constructor; renaming one
            // breaks reading of earlier streams.
            info.AddValue("TestSuite", m_suite);
            info.AddValue("SystemInformation", m_systemInformation);
            info.AddValue("ProgrammingCommandResults",
                m_programmingCommandResults);
            info.AddValue("StepResults", m_stepResults);
            info.AddValue("KnownHardware", m_knownHardware);
            info.AddValue("TestSuiteVersionId", m_testSuiteVersionId);
            info.AddValue("ApplicationVersionId", m_applicationVersionId);

            // The base data is added after this class's values; both share one SerializationInfo,
            // so keys must not collide with those the base writes.
            base.GetObjectData(info, context);
        }
    }
}

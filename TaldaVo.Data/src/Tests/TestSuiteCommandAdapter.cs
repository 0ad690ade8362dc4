using System.Collections.ObjectModel;
using System.Data;
using System.Collections.Generic;
using TaldaVo.Common;
using TaldaVo.Data.Base;
using TaldaVo.Data.Hardware;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Encapsulates the constructs needed to retrieve data from a database
    /// for a specific test
    /// </summary>
    public class TestSuiteCommandAdapter : ObjectAdapterBase
    {
        /// <summary>
        /// Kept so the lazily created child adapters can open their own connections.
        /// </summary>
        private readonly string m_connectionString;

        // the version of the test that the commands will be retrieved from
        private readonly int m_testSuiteVersionId;

        // adapters that are used for sub types retrieval 
        private TestMeasurementAdapter m_measurementAdapter;
        private ProgrammingCommandAdapter m_programmingAdapter;
        private ShutdownCommandAdapter m_shutdownAdapter;
        private StepCommandAdapter m_stepCommandAdapter;

        /// <summary>
        /// Constructs and initializes a new instance of the
        /// <see cref="TestSuiteCommandAdapter"/> class.  The constructor requires
        /// the connection string and the identifier for the test suite that will
        /// be loaded.
        /// </summary>
        /// <param name="connectionString">specifies the connection string to the
        /// database</param>
        /// <param name="testSuiteVersionId">specifies a <see cref="TestSuite"/> unique
        /// identifier that will be used as the basis for retrieving a specific test
        /// execution command set from the database - based on the specific test version
        /// </param>
        public TestSuiteCommandAdapter(string connectionString, int testSuiteVersionId)
            : base(connectionString)
        {
            m_connectionString = connectionString;
            m_testSuiteVersionId = testSuiteVersionId;
        }

        /// <summary>
        /// Specifies the stored procedure that is used to retrieve the information
        /// from the database.
        /// </summary>
        protected override string CommandText
        {
            get { return "usp_GetTestSuiteCommands"; }
        }

        /// <summary>
        /// Creates a collection of database parameters that are passed
        /// into the stored procedure that is instantiated via the adapter.
        /// </summary>
        /// <param name="command">specifies the database command from which the
        /// parameters are being retrieved from</param>
        /// <returns>
        /// a collection of database parameter <see cref="Collection<IDataParameter>"/>
        /// passed into the stored procedure (that is called via the adapter)
        /// </returns>
        protected override Collection<IDataParameter> GetParameters(IDbCommand command)
        {
            Collection<IDataParameter> parameters = new Collection<IDataParameter>();

            // create the parameter that specifies the test suite identifier
            IDataParameter suiteVersionId = command.CreateParameter();
            suiteVersionId.ParameterName = "TestSuiteVersionId";
            suiteVersionId.Value = m_testSuiteVersionId;

            parameters.Add(suiteVersionId);
            return parameters;
        }

        /// <summary>
        /// Gets a read only collection of all test commands assigned to
        /// the test suite version that was supplied to the constructor.
        /// </summary>
        public ReadOnlyCollection<TestCommand> GetVersionCommands()
        {
            List<TestCommand> commands = new List<TestCommand>();
            // Select with no filter returns all rows of the results table, in table order, so
            // commands keep the order the procedure returned.
            DataRow[] rows = ResultsTable.Select();
            if (rows != null && rows.Length > 0)
            {
                CommandInfoMapper commandInfoMapper = new CommandInfoMapper();
                CommandInfo commandInfo;
                TestCommand command;
                foreach (DataRow row in rows)
                {
                    commandInfo = commandInfoMapper.Read(row);
                    TestItemTypeMapper testItemTypeMapper = new TestItemTypeMapper();
                    TestItemType testItemType = testItemTypeMapper.Read(row);

                    CommandTargetTypeMapper commandTargetTypeMapper = new CommandTargetTypeMapper();
                    CommandTargetType targetType = commandTargetTypeMapper.Read(row);

                    DataStorageOptionMapper dataStorageOptionMapper = new DataStorageOptionMapper();
                    DataStorageOption dataStorageOption = dataStorageOptionMapper.Read(row);

                    // GetCommand returns null for an unrecognised item type unless
                    // UnrecognizedEnumeration throws, and the following setter calls would then
                    // fail.
                    command = GetCommand(commandInfo, testItemType, targetType);
                    command.SetCommandTargetType(targetType);
                    command.SetDataStorageOption(dataStorageOption);
                    command.SetTestItemType(testItemType);
                    commands.Add(command);
                }
            }
            return new ReadOnlyCollection<TestCommand>(commands);
        }

        /// <summary>
        /// Instantiates the specific test command 
        /// </summary>
        /// <param name="commandInfo">specifies the command type (programming
        /// measurement, step command, etc)</param>
        /// <param name="testItemType">specifies the command information needed to
        /// create the object</param>
        /// <param name="commandTargetType">specifies the type of target the command
        /// targets (programmer or locator)</param>
        /// <returns>
        /// the test command created for the supplied command information
        /// </returns>
        private TestCommand GetCommand(CommandInfo commandInfo, TestItemType testItemType,
            CommandTargetType commandTargetType)
        {
            TestCommand command = null;
            switch (testItemType.TestItemTypeValue)
            {
                case TestItemVariety.ProgrammingCommand:
                    command = new ProgrammingCommand(commandInfo);
                    // Only commands targeting the programmer get a programmable item; other
                    // programming commands are left without one.
                    if (commandTargetType.TargetTypeValue ==
                        TestCommandTargetType.Programmer)
                    {
                        ProgrammingCommandAdapter adapter =
                            (ProgrammingCommandAdapter)GetAdapter("ProgrammingAdapter");
                        ProgrammableItem programmableItem =
                            adapter.GetProgrammableItem(commandInfo.ItemId);
                        ((ProgrammingCommand)command).SetProgrammableItem(programmableItem);
                    }
                    break;
                case TestItemVariety.SuiteShutdownCommand:
                    command = new ShutdownCommand(commandInfo);
                    ShutdownCommandAdapter adapterSc =
                        (ShutdownCommandAdapter)GetAdapter("ShutdownAdapter");
                    ((ShutdownCommand)command).ExecuteOnFail = adapterSc.GetExecuteOnFail(commandInfo.ItemId);
                    break;
                case TestItemVariety.SuiteStartupCommand:
                    command = new StartupCommand(commandInfo);
                    break;
                case TestItemVariety.StepStartupCommand:
                    command = new StepCommand(commandInfo);
                    StepCommandAdapter stepAdapter = 
                        (StepCommandAdapter)GetAdapter("StepAdapter");
                    ((StepCommand)command).StepId = 
                        stepAdapter.GetStepId(commandInfo.ItemId);
                    break;

                case TestItemVariety.StepShutdownCommand:
                    command = new StepShutdownCommand(commandInfo);
                    StepCommandAdapter stepShutAdapter =
                        (StepCommandAdapter)GetAdapter("StepAdapter");
                    ((StepShutdownCommand)command).StepId = 
                        stepShutAdapter.GetStepId(commandInfo.ItemId);

                    ShutdownCommandAdapter stepShutOnFailAdapter =
                        (ShutdownCommandAdapter)GetAdapter("ShutdownAdapter");
                    ((StepShutdownCommand)command).ExecuteOnFail =
                        stepShutOnFailAdapter.GetExecuteOnFail(commandInfo.ItemId);
                    break;
                case TestItemVariety.Measurement:
                    TestMeasurementAdapter measurementAdapter = 
                        (TestMeasurementAdapter)GetAdapter("MeasurementAdapter");
                    // Measurements are built entirely by the measurement adapter, which chooses
                    // the concrete measurement class.
                    command = measurementAdapter.GetMeasurement(commandInfo);                   
                    break;
                default:   
                    // An unrecognised variety leaves the command null.
                    GeneralUtilities.UnrecognizedEnumeration("testCommandType",
                        testItemType.Name, "GetCommand");
                    break;
            }
            return command;           
        }

        /// <summary>
        /// Syntactic sugar - creates the correct adapter, at the correct time,
        /// just once.
        /// </summary>
        /// <param name="adapterName">specifies the type of adapter that will be
        /// returned.</param>
        /// <returns>
        /// A instance of a specific <see cref="ObjectAdapterBase"/>
        /// </returns>
        private ObjectAdapterBase GetAdapter (string adapterName)
        {
            ObjectAdapterBase adapter = null;
            switch (adapterName)
            {
                case "ProgrammingAdapter":
                    if (m_programmingAdapter == null)
                    {
                        m_programmingAdapter = new ProgrammingCommandAdapter(m_connectionString);
                        m_programmingAdapter.Execute();
                    }
                    adapter = m_programmingAdapter; 
                    break;
                case "ShutdownAdapter":
                    if (m_shutdownAdapter == null)
                    {
                        m_shutdownAdapter = new ShutdownCommandAdapter(m_connectionString);
                        m_shutdownAdapter.Execute();
                    }
                    adapter = m_shutdownAdapter; 
                    break;
                case "StepAdapter":
                    if (m_stepCommandAdapter == null)
                    {
                        m_stepCommandAdapter = new StepCommandAdapter(m_connectionString);
                        m_stepCommandAdapter.Execute();
                    }
                    adapter = m_stepCommandAdapter;
                    break;
                case "MeasurementAdapter":
                    if (m_measurementAdapter == null)
                    {
                        m_measurementAdapter = new TestMeasurementAdapter(m_connectionString);
                        m_measurementAdapter.Execute();
                    }
                    adapter = m_measurementAdapter;
                    break;
                default:
                    // An unknown name returns null, which the casts in GetCommand pass on and the
                    // next member access would fail on.
                    break;
            }
            return adapter;
        }

        /// <summary>
        /// Child adapters exist only when they were needed, so each is disposed only if it was
        /// created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_stepCommandAdapter != null)
            {
                m_stepCommandAdapter.Dispose();
            }
            if (m_programmingAdapter != null)
            {
                m_programmingAdapter.Dispose();
            }
            if (m_shutdownAdapter != null)
            {
                m_shutdownAdapter.Dispose();
            }
            if (m_measurementAdapter != null)
            {
                m_measurementAdapter.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;
using TaldaVo.Data.Hardware;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Represents a test suite version that can be used to run a series of device tests with a method interface. 
    /// <remarks>
    /// Version 1
    /// </remarks>
    /// </summary>    
    [global::System.Serializable]
    public class TestSuiteVersion : VersionedItem
    {
        #region Constants
        /// <summary>
        /// Written into the stream as "TestSuiteVersionVersion". The deserializing constructor
        /// reads it but does not branch on it yet, so any change to the serialized fields needs a
        /// new number and handling there.
        /// </summary>
        private const int VERSION = 1;
        #endregion // Constants

        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="databaseId">The database identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="versionNumber">The version number.</param>
        public TestSuiteVersion(Int32 databaseId, String name, String description, Int32 versionNumber)
            : base(databaseId, name, description, versionNumber)
        {
            // m_testSteps and m_commands are the source data and the only collections serialized.
            // The derived collections below are rebuilt from them by RefreshCollections.
            m_testSteps = new Dictionary<Int32, TestStep>();
            m_commands = new List<TestCommand>();

            m_deviceVersionIds = new List<Int32>();
            m_boardVersionIds = new List<Int32>();

            // These derived collections start empty, and m_refreshCollections is set so the first
            // read of any command or step property rebuilds them.
            m_devices = new Dictionary<Int32, Device>();
            m_boards = new Dictionary<Int32, Board>();
            m_startupCommands = new List<StartupCommand>();
            m_shutdownCommands = new List<ShutdownCommand>();
            m_programmingCommands = new List<ProgrammingCommand>();
            m_steps = new Dictionary<Int32, TestStep>();
            m_refreshCollections = true;
        }

        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="item">The item to copy the data from into this object.</param>
        public TestSuiteVersion(VersionedItem item)
            : this(item.ItemId, item.Name, item.Description, item.VersionNumber)
        { }

        /// <summary>
        /// Constructs the object from the SerializationInfo.
        /// </summary>
        /// <param name="info">The SerializationInfo that contains the serialized data.</param>
        /// <param name="context">The StreamingContext indicating the source of the stream.</param>
        protected TestSuiteVersion(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Only the source collections come from the stream. Boards and devices are not
            // serialized, so a deserialized instance has none until AddBoard and AddDevice are
            // called again.
            Int32 version = info.GetInt32("TestSuiteVersionVersion");
            m_testSteps = (Dictionary<Int32, TestStep>)info.GetValue("TestSteps", typeof(Dictionary<Int32, TestStep>));
            m_commands = (List<TestCommand>)info.GetValue("Commands", typeof(List<TestCommand>));

            m_deviceVersionIds = (List<Int32>)info.GetValue("DeviceVersionIds", typeof(List<Int32>));
            m_boardVersionIds = (List<Int32>)info.GetValue("BoardVersionIds", typeof(List<Int32>));

            // The derived collections are not in the stream. They are recreated empty and flagged
            // for rebuild so they are filled on first access.
            m_devices = new Dictionary<Int32, Device>();
            m_boards = new Dictionary<Int32, Board>();
            m_startupCommands = new List<StartupCommand>();
            m_shutdownCommands = new List<ShutdownCommand>();
            m_programmingCommands = new List<ProgrammingCommand>();
            m_steps = new Dictionary<Int32, TestStep>();
            m_refreshCollections = true;
        }

        #region Public Methods        
        /// <summary>
        /// The ids of the boards that are included in this test suite.
        /// </summary>
        public ReadOnlyCollection<Int32> BoardVersionIds
        {
            get
            {
                // Wraps the live list, so a later SetBoardVersionIds call changes what an earlier
                // returned collection shows.
                return new ReadOnlyCollection<Int32>(m_boardVersionIds);
            }
        }

        /// <summary>
        /// The ids of the devices that are included in this test suite.
        /// </summary>
        public ReadOnlyCollection<Int32> DeviceVersionIds
        {
            get
            {
                return new ReadOnlyCollection<Int32>(m_deviceVersionIds);
            }
        }

        /// <summary>
        /// Gets the boards that are contained in this test suite.
        /// </summary>
        public ReadOnlyCollection<Board> Boards
        {
            get
            {
                // Returns a snapshot copy in dictionary enumeration order, with no sorting by id
                // or name.
                Board[] array = new Board[m_boards.Count];
                if (m_boards.Count > 0)
                {
                    m_boards.Values.CopyTo(array, 0);
                }
                return new ReadOnlyCollection<Board>(array);
            }
        }

        /// <summary>
        /// Gets the devices that are contained in this test suite.
        /// </summary>
        public ReadOnlyCollection<Device> Devices
        {
            get
            {
                Device[] array = new Device[m_devices.Count];
                if (m_devices.Count > 0)
                {
                    m_devices.Values.CopyTo(array, 0);
                }
                return new ReadOnlyCollection<Device>(array);
            }
        }

        /// <summary>
        /// Gets the shutdown commands.
        /// </summary>
        /// <value>The shutdown commands.</value>
        public ReadOnlyCollection<ShutdownCommand> ShutdownCommands
        {
            get
            {
                // The refresh must run before the copy, or a read after SetCommands or AddTestStep
                // would return stale commands.
                if (m_refreshCollections) { RefreshCollections(); }
                ShutdownCommand[] array = new ShutdownCommand[m_shutdownCommands.Count];
                if (m_shutdownCommands.Count > 0)
                {
                    m_shutdownCommands.CopyTo(array, 0);
                }
                // SortCommands takes a List<TestCommand>, so the commands are widened for sorting
                // and then cast back. Each element is known to be a ShutdownCommand because only
                // those were copied in.
                List<TestCommand> list = new List<TestCommand>(array);
                // The result is ordered by CommandNumber. For example, commands numbered 3, 1 and
                // 2 come back as 1, 2, 3.
                DataUtilities.SortCommands(list);
                List<ShutdownCommand> shutdownList = new List<ShutdownCommand>();
                foreach (TestCommand command in list)
                {
                    shutdownList.Add((ShutdownCommand)command);
                }
                return new ReadOnlyCollection<ShutdownCommand>(shutdownList);
            }
        }

        /// <summary>
        /// Gets the startup commands.
        /// </summary>
        /// <value>The startup commands.</value>
        public ReadOnlyCollection<StartupCommand> StartupCommands
        {
            get
            {
                if (m_refreshCollections) { RefreshCollections(); }
                StartupCommand[] array = new StartupCommand[m_startupCommands.Count];
                if (m_startupCommands.Count > 0)
                {
                    m_startupCommands.CopyTo(array, 0);
                }
                List<TestCommand> list = new List<TestCommand>(array);
                DataUtilities.SortCommands(list);

                List<StartupCommand> startupList = new List<StartupCommand>();
                foreach (TestCommand command in list)
                {
                    startupList.Add((StartupCommand)command);
                }
                return new ReadOnlyCollection<StartupCommand>(startupList);
            }
        }

        /// <summary>
        /// Gets the programming commands.
        /// </summary>
        /// <value>The programming commands.</value>
        public ReadOnlyCollection<ProgrammingCommand> ProgrammingCommands
        {
            get
            {
                if (m_refreshCollections) { RefreshCollections(); }
                ProgrammingCommand[] array = new ProgrammingCommand[m_programmingCommands.Count];
                if (m_programmingCommands.Count > 0)
                {
                    m_programmingCommands.CopyTo(array, 0);
                }
                List<TestCommand> list = new List<TestCommand>(array);
                DataUtilities.SortCommands(list);

                List<ProgrammingCommand> startupList = new List<ProgrammingCommand>();
                foreach (TestCommand command in list)
                {
                    startupList.Add((ProgrammingCommand)command);
                }
                return new ReadOnlyCollection<ProgrammingCommand>(startupList);
            }
        }

        /// <summary>
        /// Gets the steps.
        /// </summary>
        /// <value>The steps.</value>
        public ReadOnlyCollection<TestStep> Steps
        {
            get
            {
                if (m_refreshCollections)
                {
                    RefreshCollections();
                }
                TestStep[] array = new TestStep[m_steps.Count];
                if (m_steps.Count > 0)
                {
                    m_steps.Values.CopyTo(array, 0);
                }

                List<TestStep> list = new List<TestStep>(array);
                // Steps are ordered by StepNumber, not by ItemId, which keys the dictionary.
                DataUtilities.SortSteps(list);
                return new ReadOnlyCollection<TestStep>(list);
            }
        }

        /// <summary>
        /// Used when populating the test suite with boards from the database.
        /// </summary>
        /// <param name="board">The board to add.</param>
        /// <exception cref="ArgumentNullException">The board parameter is null.</exception>
        /// <exception cref="ArgumentException">A board with duplicate id has already been added.</exception>
        public void AddBoard(Board board)
        {
            // Boards are not part of the refresh cycle, so adding one does not set
            // m_refreshCollections.
            GeneralUtilities.VerifyNotNull(board, "board", LoggingLibrary.TaldaVoData);
            Int32 boardId = board.ItemId;
            // A duplicate ItemId is logged and then rejected with ArgumentException, instead of
            // silently replacing the board already stored.
            if (!m_boards.ContainsKey(boardId))
            {
                m_boards.Add(boardId, board);
                return;
            }

            const string method = "AddBoard";
            String message = String.Format("Attempted to add duplicate board with id {0} to test suite version with id {1}", boardId, ItemId);
            ArgumentException ex = new ArgumentException(message, "board");
            CreateLogEntry(ErrorSeverity.Development, method, message, message);
            throw ex;
        }

        /// <summary>
        /// Determines whether the instance contains a board with the specified board id.
        /// </summary>
        /// <param name="boardId">The id of the board.</param>
        /// <returns><c>true</c> if it contains a board with the specified board id; otherwise, <c>false</c>.</returns>
        public bool ContainsBoard(Int32 boardId)
        {
            return m_boards.ContainsKey(boardId);
        }

        /// <summary>
        /// Used when populating the test suite with devices from the database.
        /// </summary>
        /// <param name="device">The device to add.</param>
        /// <exception cref="ArgumentNullException">The device parameter is null.</exception>
        /// <exception cref="ArgumentException">A device with duplicate id has already been added.</exception>
        public void AddDevice(Device device)
        {
            // Devices follow the same rules as boards: a duplicate id throws, and the derived
            // collections are not invalidated.
            GeneralUtilities.VerifyNotNull(device, "device", LoggingLibrary.TaldaVoData);
            Int32 deviceId = device.ItemId;
            if (!m_devices.ContainsKey(deviceId))
            {
                m_devices.Add(deviceId, device);
                return;
            }

            const string method = "AddDevice";
            String message = String.Format("Attempted to add duplicate device with id {0} to test suite version with id {1}", deviceId, ItemId);
            ArgumentException ex = new ArgumentException(message, "device");
            CreateLogEntry(ErrorSeverity.Development, method, message, message);
            throw ex;
        }

        /// <summary>
        /// Determines whether the instance contains a device with the specified device id.
        /// </summary>
        /// <param name="deviceId">The id of the device.</param>
        /// <returns><c>true</c> if it contains a device with the specified device id; otherwise, <c>false</c>.</returns>
        public bool ContainsDevice(Int32 deviceId)
        {
            return m_devices.ContainsKey(deviceId);
        }

        /// <summary>
        /// Adds the step.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <exception cref="ArgumentNullException">The step parameter is null.</exception>
        /// <exception cref="ArgumentException">A step with duplicate id has already been added.</exception>
        public void AddTestStep(TestStep step)
        {
            GeneralUtilities.VerifyNotNull(step, "step", LoggingLibrary.TaldaVoData);
            Int32 stepId = step.ItemId;
            // A new step marks the derived collections stale so the next read rebuilds m_steps
            // with a copy of it.
            if (!m_testSteps.ContainsKey(stepId))
            {
                m_testSteps.Add(stepId, step);
                m_refreshCollections = true;
                return;
            }

            const string method = "AddTestStep";
            String message = String.Format("Attempted to add duplicate step with id {0} to test suite version with id {1}", stepId, ItemId);
            ArgumentException ex = new ArgumentException(message, "step");
            CreateLogEntry(ErrorSeverity.Development, method, message, message);
            throw ex;
        }

        /// <summary>
        /// Gets a collection of any required system device names.
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<String> RequiredSystemDevices()
        {
            // Reads the raw derived lists, which are unsorted. The result keeps first-seen order:
            // startup, then programming, then shutdown commands, then each step's own devices,
            // with duplicates dropped.
            if (m_refreshCollections) { RefreshCollections(); }

            List<String> requiredDevices = new List<string>();
            foreach (StartupCommand command in m_startupCommands)
            {
                if (command.TargetType == TestCommandTargetType.SystemDevice &&
                    !requiredDevices.Contains(command.TargetName))
                {
                    requiredDevices.Add(command.TargetName);
                }
            }
            foreach (ProgrammingCommand command in m_programmingCommands)
            {
                if (command.TargetType == TestCommandTargetType.SystemDevice &&
                    !requiredDevices.Contains(command.TargetName))
                {
                    requiredDevices.Add(command.TargetName);
                }
            }
            foreach (ShutdownCommand command in m_shutdownCommands)
            {
                if (command.TargetType == TestCommandTargetType.SystemDevice &&
                    !requiredDevices.Contains(command.TargetName))
                {
                    requiredDevices.Add(command.TargetName);
                }
            }
            foreach (TestStep step in m_steps.Values)
            {
                ReadOnlyCollection<String> deviceNames = step.RequiredSystemDevices();
                foreach (String name in deviceNames)
                {
                    if (!requiredDevices.Contains(name))
                    {
                        requiredDevices.Add(name);
                    }
                }
            }
            return new ReadOnlyCollection<String>(requiredDevices);
        }

        /// <summary>
        /// Sets the ids of the boards that are intended to be tested.
        /// </summary>
        public void SetBoardVersionIds(IEnumerable<int> boardVersionIds)
        {
            // A null argument clears the list and leaves it empty, rather than throwing.
            m_boardVersionIds.Clear();
            if (boardVersionIds != null) { m_boardVersionIds.AddRange(boardVersionIds); }
        }

        /// <summary>
        /// Sets the ids of the devices that are intended to be tested.
        /// </summary>
        public void SetDeviceVersionIds(IEnumerable<int> deviceVersionIds)
        {
            m_deviceVersionIds.Clear();
            if (deviceVersionIds != null) { m_deviceVersionIds.AddRange(deviceVersionIds); }
        }

        /// <summary>
        /// Sets the test suite commands.
        /// </summary>
        /// <param name="commands">The commands.</param>
        public void SetCommands(IEnumerable<TestCommand> commands)
        {
            // Replaces all commands at once. A null argument leaves the suite with no commands.
            // The flag forces the next read to redistribute them.
            m_commands.Clear();
            if (commands != null) { m_commands.AddRange(commands); }
            m_refreshCollections = true;
        }

        /// <summary>
        /// Make a deep copy of this object.
        /// </summary>
        /// <returns>A deep copy of this object.</returns>
        public TestSuiteVersion Copy()
        {
            // The copy includes only what GetObjectData writes, so boards, devices and the derived
            // collections are not carried over. They are rebuilt or re-added on the copy.
            return GeneralUtilities.GetCopy<TestSuiteVersion>(this);
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// Populates the step collection with the appropriate commands from the collection of startup, programming and shutdown commands.
        /// </summary>
        private void RefreshCollections()
        {
            // Every rebuild starts from scratch, so commands removed by SetCommands do not linger
            // in the derived lists.
            m_startupCommands.Clear();
            m_shutdownCommands.Clear();
            m_programmingCommands.Clear();
            m_steps.Clear();

            TestStep step;
            TestStep copy;
            // add the steps to the current collection
            foreach (KeyValuePair<Int32, TestStep> kvPair in m_testSteps)
            {
                step = kvPair.Value;
                // add a copy with empty command lists
                copy = step.Copy();
                copy.ClearCollections();
                m_steps.Add(copy.ItemId, copy);
            }
            foreach (TestCommand command in m_commands)
            {
                // Each command goes to exactly one place according to its variety. Varieties not
                // listed here are dropped from every derived collection.
                switch (command.TestItemTypeValue)
                {
                    case TestItemVariety.Measurement:
                        // If the step id matches no step, GetStep returns TestStep.Empty. The
                        // command is then attached to that throwaway instance and does not appear
                        // under any step.
                        step = GetStep((StepCommand)command);
                        step.AddMeasurement((TestMeasurement)command);
                        break;
                    case TestItemVariety.ProgrammingCommand:
                        m_programmingCommands.Add((ProgrammingCommand)command);
                        break;
                    case TestItemVariety.StepShutdownCommand:
                        // Uses the integer overload because StepShutdownCommand is passed by its
                        // StepId rather than as a StepCommand.
                        step = GetStep(((StepShutdownCommand)command).StepId);
                        step.AddShutdownCommand((StepShutdownCommand)command);
                        break;
                    case TestItemVariety.StepStartupCommand:
                        step = GetStep((StepCommand)command);
                        step.AddStartupCommand((StepCommand)command);
                        break;
                    case TestItemVariety.SuiteShutdownCommand:
                        m_shutdownCommands.Add((ShutdownCommand)command);
                        break;
                    case TestItemVariety.SuiteStartupCommand:
                        m_startupCommands.Add((StartupCommand)command);
                        break;
                }
            }
            // The flag is cleared only after the whole rebuild. If a cast throws partway through,
            // the flag stays set and the next read retries.
            m_refreshCollections = false;
        }

        /// <summary>
        /// Returns a new empty step when the id is unknown, instead of throwing or returning null.
        /// </summary>
        private TestStep GetStep(StepCommand stepCommand)
        {
            Int32 stepId = stepCommand.StepId;
            if (m_steps.ContainsKey(stepId))
            {
                return m_steps[stepId];
            }
            return TestStep.Empty;
        }

        private TestStep GetStep(Int32 stepId)
        {
            if (m_steps.ContainsKey(stepId))
            {
                return m_steps[stepId];
            }
            return TestStep.Empty;
        }
        #endregion // Private Methods

        /// <summary>
        /// Populates the SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <remarks>Note that properties should not be used to populate the SerializationInfo as 
        /// properties do not have 'set' accessors at this time.  Use fields exclusively.</remarks>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        /// <exception cref="ArgumentNullException">If the SerializationInfo parameter is null.</exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the source collections and the id lists are written. Everything else is rebuilt
            // or re-added after deserialization.
            info.AddValue("TestSuiteVersionVersion", VERSION);
            info.AddValue("TestSteps", m_testSteps);
            info.AddValue("Commands", m_commands);
            info.AddValue("DeviceVersionIds", m_deviceVersionIds);
            info.AddValue("BoardVersionIds", m_boardVersionIds);
            base.GetObjectData(info, context);
        }

        #region Public Properties
        /// <summary>
        /// Gets an empty structure of the type.
        /// </summary>
        /// <value>The empty.</value>
        public static TestSuiteVersion Empty { get { return new TestSuiteVersion(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, 
            GeneralUtilities.InvalidString, GeneralUtilities.InvalidInt); }}
        #endregion // Public Properties

        #region Private Members
        private readonly Dictionary<Int32, TestStep> m_testSteps;
        private readonly List<TestCommand> m_commands;
        private readonly List<Int32> m_deviceVersionIds;
        private readonly List<Int32> m_boardVersionIds;
        private readonly Dictionary<Int32, Device> m_devices;
        private readonly Dictionary<Int32, Board> m_boards;
        private readonly List<StartupCommand> m_startupCommands;
        private readonly List<ShutdownCommand> m_shutdownCommands;
        private readonly List<ProgrammingCommand> m_programmingCommands;
        private readonly Dictionary<Int32, TestStep> m_steps;

        private Boolean m_refreshCollections;
        #endregion // Private Members
    }
}

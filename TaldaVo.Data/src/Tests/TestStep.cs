/*
 * One step of a test, holding three keyed sets of commands (startup commands, shutdown commands
 * and measurements) together with a step number and a continue-on-fail flag. Each Add method
 * checks that its command is not null, is of the variety its set expects and has an ItemId not
 * already in that set, and logs and throws InvalidOperationException otherwise. The collection
 * properties return fresh lists ordered by DataUtilities.SortCommands, so callers cannot change
 * the sets directly. RequiredSystemDevices scans all three sets for system-device targets, and
 * custom serialization stores the sets and both scalars under fixed keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    [Serializable]
    public class TestStep : TestItem
    {
        #region Constants

        /// <summary>
        /// Written as TestStepVersion by GetObjectData and read back by the serialization
        /// constructor.
        /// </summary>
        private const int VERSION = 1;

        #endregion

        #region Private Members

        /// <summary>
        /// Each set is keyed by the command's ItemId, which is how duplicates are caught; the
        /// fields are readonly, so after construction the sets are only added to or cleared.
        /// </summary>
        private readonly Dictionary<int, TestMeasurement> m_measurements;
        private readonly Dictionary<int, StepShutdownCommand> m_shutdownCommands;
        private readonly Dictionary<int, StepCommand> m_startupCommands;
        /// <summary>
        /// Starts false; only the ContinueOnFail setter and deserialization change it.
        /// </summary>
        private bool m_continueOnFail;
        private int m_stepNumber;

        #endregion

        #region Construction

        /// <summary>
        /// Default Constructor.
        /// </summary>
        /// <param name="databaseId">The database id for this step.</param>
        /// <param name="name">The name of the step.</param>
        /// <param name="description">The description of the step.</param>
        public TestStep( int databaseId, string name, string description ) : base( databaseId, name, description )
        {
            // All three sets start empty and are filled only through the Add methods.
            m_startupCommands = new Dictionary<int, StepCommand>();
            m_shutdownCommands = new Dictionary<int, StepShutdownCommand>();
            m_measurements = new Dictionary<int, TestMeasurement>();
            // The step number stays at GeneralUtilities.InvalidInt until a caller sets StepNumber.
            m_stepNumber = GeneralUtilities.InvalidInt;
        }

        /// <summary>
        /// TestStep constructor.
        /// </summary>
        /// <param name="itemType">The <see cref="ItemType"/> that this <see cref="TestStep"/> shadows.</param>
        public TestStep( ItemType itemType  ) : this( itemType.ItemId, itemType.Name, itemType.Description )
        {
        }
        #endregion
        #region Deserialization Constructor

        /// <summary>
        /// Rebuilds a step from stored data; the base constructor restores the inherited fields
        /// before this body runs.
        /// </summary>
        protected TestStep( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
            int version = info.GetInt32( "TestStepVersion" );
            // The sets come back as whole dictionary objects under the keys GetObjectData used; a
            // missing key throws SerializationException.
            m_startupCommands = ( Dictionary<int, StepCommand> )info.GetValue( "StartupCommands", typeof( Dictionary<int, StepCommand> ) );
            m_shutdownCommands = ( Dictionary<int, StepShutdownCommand> )info.GetValue( "ShutdownCommands", typeof( Dictionary<int, StepShutdownCommand> ) );
            m_measurements = ( Dictionary<int, TestMeasurement> )info.GetValue( "Measurements", typeof( Dictionary<int, TestMeasurement> ) );
            // GetInt32 and GetBoolean match the int and bool that GetObjectData writes for these
            // two fields.
            m_stepNumber = info.GetInt32( "StepNumber" );
            m_continueOnFail = info.GetBoolean( "ContinueOnFail" );
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Indicates whether or not on failure the test should continue to the next <see cref="TestStep"/> in the collection, or 
        /// exit at the current step.
        /// </summary>
        public bool ContinueOnFail
        {
            get { return m_continueOnFail; }
            set { m_continueOnFail = value; }
        }


        /// <summary>
        /// Gets or sets the step number.
        /// </summary>
        public int StepNumber
        {
            // Any int is accepted; nothing here checks the number against other steps.
            get { return m_stepNumber; }
            set { m_stepNumber = value; }
        }

        /// <summary>
        /// The collection of <see cref="TestMeasurement"/> objects to execute during this step.
        /// </summary>
        public ReadOnlyCollection<TestMeasurement> Measurements
        {
            get
            {
                // The values are copied into an array, so the sort below works on a snapshot and
                // never touches the dictionary; with no measurements the array has length 0 and an
                // empty collection is returned.
                TestMeasurement[] measurements = new TestMeasurement[ m_measurements.Count ];
                if ( m_measurements.Count > 0 )
                {
                    m_measurements.Values.CopyTo( measurements, 0 );
                }

                // The array becomes a list of TestCommand so it can be passed to SortCommands; the
                // resulting order comes from DataUtilities.SortCommands, not from the order of
                // adding.
                List<TestCommand> commands = new List<TestCommand>( measurements );
                DataUtilities.SortCommands( commands );

                List<TestMeasurement> sorted = new List<TestMeasurement>();
                foreach ( TestCommand command in commands )
                {
                    // This cast cannot fail, because every element came from the TestMeasurement
                    // dictionary.
                    sorted.Add( ( TestMeasurement )command );
                }

                return new ReadOnlyCollection<TestMeasurement>( sorted );
            }
        }

        /// <summary>
        /// The collection of <see cref="StepShutdownCommand"/> objects to execute during this step.
        /// </summary>
        public ReadOnlyCollection<StepShutdownCommand> ShutdownCommands
        {
            get
            {
                // Same snapshot, sort and cast-back steps as Measurements, applied to the shutdown
                // set; every call builds a new list.
                StepShutdownCommand[] shutdownCommands = new StepShutdownCommand[ m_shutdownCommands.Count ];
                if ( m_shutdownCommands.Count > 0 )
                {
                    m_shutdownCommands.Values.CopyTo( shutdownCommands, 0 );
                }

                List<TestCommand> commands = new List<TestCommand>( shutdownCommands );
                DataUtilities.SortCommands( commands );

                List<StepShutdownCommand> sorted = new List<StepShutdownCommand>();
                foreach ( TestCommand command in commands )
                {
                    sorted.Add( ( StepShutdownCommand )command );
                }

                return new ReadOnlyCollection<StepShutdownCommand>( sorted );
            }
        }

        /// <summary>
        /// The collection of <see cref="StepCommand"/> objects to execute during this step.
        /// </summary>
        public ReadOnlyCollection<StepCommand> StartupCommands
        {
            get
            {
                // Same steps as Measurements, applied to the startup set of StepCommand objects.
                StepCommand[] startupCommands = new StepCommand[ m_startupCommands.Count ];
                if ( m_startupCommands.Count > 0 )
                {
                    m_startupCommands.Values.CopyTo( startupCommands, 0 );
                }

                List<TestCommand> commands = new List<TestCommand>( startupCommands );
                DataUtilities.SortCommands( commands );

                List<StepCommand> sorted = new List<StepCommand>();
                foreach ( TestCommand command in commands )
                {
                    sorted.Add( ( StepCommand )command );
                }

                return new ReadOnlyCollection<StepCommand>( sorted );
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Adds a <see cref="TestMeasurement"/> to the collection of measurements performed in this step.
        /// </summary>
        /// <param name="measurement">Type to test against <see cref="TestMeasurement"/>.</param>
        public void AddMeasurement( TestMeasurement measurement )
        {
            GeneralUtilities.VerifyNotNull( measurement, "measurement", LoggingLibrary.Data );
            // Checks run in this order: null, then variety, then duplicate ItemId; each failure
            // logs at ErrorSeverity.Development before throwing, and nothing is added.
            if ( measurement.TestItemTypeValue == TestItemVariety.Measurement )
            {
                // Adding a second measurement with ItemId 5 reaches the else branch below, so the
                // first one with that id stays in place.
                if ( !m_measurements.ContainsKey( measurement.ItemId ) )
                {
                    m_measurements.Add( measurement.ItemId, measurement );
                }
                else
                {
                    // The message names the step by Name and is used as both log texts before the
                    // exception carrying it is thrown.
                    string message = string.Format( "Attempted to add duplicate command id {0} as a step measurement to step {1}", measurement.ItemId, Name );
                    InvalidOperationException exception = new InvalidOperationException( message );
                    CreateLogEntry( ErrorSeverity.Development, "AddMeasurement", message, message );
                    throw exception;
                }
            }
            else
            {
                // A command whose TestItemTypeValue is not Measurement, such as a startup command,
                // is refused here even when its ItemId is free.
                string message = string.Format( "Attempted to add command of type {0} as a step measurement to step {1}", measurement.TestItemTypeValue, Name );
                InvalidOperationException exception = new InvalidOperationException( message );
                CreateLogEntry( ErrorSeverity.Development, "AddMeasurement", message, message );
                throw exception;
            }
        }

        /// <summary>
        /// Empties all three sets but leaves StepNumber and ContinueOnFail as they are.
        /// </summary>
        public void ClearCollections()
        {
            m_measurements.Clear();
            m_shutdownCommands.Clear();
            m_startupCommands.Clear();
        }

        /// <summary>
        /// Adds a <see cref="StepShutdownCommand"/> to the collection of <see cref="ShutdownCommands"/> for this step.
        /// </summary>
        /// <param name="shutdownCommand">The command to add to the collection.</param>
        public void AddShutdownCommand( StepShutdownCommand shutdownCommand )
        {
            GeneralUtilities.VerifyNotNull( shutdownCommand, "shutdownCommand", LoggingLibrary.Data );
            // Only the StepShutdownCommand variety is accepted; the duplicate check on ItemId and
            // the logging follow AddMeasurement.
            if ( shutdownCommand.TestItemTypeValue == TestItemVariety.StepShutdownCommand )
            {
                if ( !m_shutdownCommands.ContainsKey( shutdownCommand.ItemId ) )
                {
                    m_shutdownCommands.Add( shutdownCommand.ItemId, shutdownCommand );
                }
                else
                {
                    string message = string.Format( "Attempted to add duplicate command id {0} as a step shutdown command to step {1}", shutdownCommand.ItemId, Name );
                    InvalidOperationException exception = new InvalidOperationException( message );
                    CreateLogEntry( ErrorSeverity.Development, "AddShutdownCommand", message, message );
                    throw exception;
                }
            }
            else
            {
                string message = string.Format( "Attempted to add command of type {0} as a step shutdown command to step {1}", shutdownCommand.TestItemTypeValue, Name );
                InvalidOperationException exception = new InvalidOperationException( message );
                CreateLogEntry( ErrorSeverity.Development, "AddShutdownCommand", message, message );
                throw exception;
            }
        }

        /// <summary>
        /// Adds a <see cref="StepCommand"/> to the collection of <see cref="StartupCommands"/> for this step.
        /// </summary>
        /// <param name="startupCommand">The command to add to the collection.</param>
        public void AddStartupCommand( StepCommand startupCommand )
        {
            GeneralUtilities.VerifyNotNull( startupCommand, "startupCommand", LoggingLibrary.Data );
            // Only the StepStartupCommand variety is accepted into the startup set, with the same
            // duplicate rule keyed on ItemId.
            if ( startupCommand.TestItemTypeValue == TestItemVariety.StepStartupCommand )
            {
                if ( !m_startupCommands.ContainsKey( startupCommand.ItemId ) )
                {
                    m_startupCommands.Add( startupCommand.ItemId, startupCommand );
                }
                else
                {
                    string message = string.Format( "Attempted to add duplicate command id {0} as a step startup command to step {1}", startupCommand.ItemId, Name );
                    InvalidOperationException exception = new InvalidOperationException( message );
                    CreateLogEntry( ErrorSeverity.Development, "AddStartupCommand", message, message );
                    throw exception;
                }
            }
            else
            {
                string message = string.Format( "Attempted to add command of type {0} as a step startup command to step {1}", startupCommand.TestItemTypeValue, Name );
                InvalidOperationException exception = new InvalidOperationException( message );
                CreateLogEntry( ErrorSeverity.Development, "AddStartupCommand", message, message );
                throw exception;
            }
        }

        /// <summary>
        /// Scans through all actions for this step.  Returns a list of strings for any system device that
        /// is required to run this test.
        /// </summary>
        /// <returns>The names of the required system devices.</returns>
        public ReadOnlyCollection<string> RequiredSystemDevices()
        {
            // Names are gathered in the order found: startup commands first, then shutdown
            // commands, then measurements; Contains keeps each name once, so "PSU" targeted by
            // both a startup and a shutdown command appears a single time.
            List<string> devices = new List<string>();

            foreach ( StepCommand cmd in m_startupCommands.Values)
            {
                TestCommandTargetType targetType = cmd.TargetType;
                // Contains uses ordinary string equality, so two names that differ only in case
                // are both kept.
                if ( (targetType == TestCommandTargetType.SystemDevice) && ( !devices.Contains( cmd.TargetName ) ) )
                {
                    devices.Add( cmd.TargetName );
                }
            }

            foreach ( StepShutdownCommand cmd in m_shutdownCommands.Values)
            {
                TestCommandTargetType targetType = cmd.TargetType;
                if ( ( targetType == TestCommandTargetType.SystemDevice ) && ( !devices.Contains( cmd.TargetName ) ) )
                {
                    devices.Add( cmd.TargetName );
                }
            }

            foreach ( TestMeasurement cmd in m_measurements.Values)
            {
                TestCommandTargetType targetType = cmd.TargetType;
                if ( ( targetType == TestCommandTargetType.SystemDevice ) && ( !devices.Contains( cmd.TargetName ) ) )
                {
                    devices.Add( cmd.TargetName );
                }
            }

            // Within each set the order follows the dictionary's enumeration of its values, not
            // SortCommands.
            return new ReadOnlyCollection<string>( devices );
        }

        /// <summary>
        /// Constructs a duplicate copy of this object.
        /// </summary>
        /// <returns>A duplicate copy of this object.</returns>
        public TestStep Copy()
        {
            return GeneralUtilities.GetCopy<TestStep>( this );
        }

        public static TestStep Empty
        {
            // A new instance is built on every access, so changes made to one empty step never
            // show up in another.
            get { return new TestStep( GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString,
                GeneralUtilities.InvalidString ); }
        }

        /// <summary>
        /// Gets the serialization information from this object.
        /// </summary>
        /// <param name="info">The container of the serialized data.</param>
        /// <param name="context">The context of the serialization procedure.</param>
        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            // The keys written here are the ones the serialization constructor reads; the base
            // class adds its own fields after these.
            info.AddValue( "TestStepVersion", VERSION );

            // The dictionaries are stored whole, so every command object they hold is serialized
            // along with the step.
            info.AddValue( "StartupCommands", m_startupCommands );
            info.AddValue( "ShutdownCommands", m_shutdownCommands );
            info.AddValue( "Measurements", m_measurements );
            info.AddValue( "StepNumber", m_stepNumber );
            info.AddValue( "ContinueOnFail", m_continueOnFail );
            base.GetObjectData( info, context );
        }

        #endregion
    }
}

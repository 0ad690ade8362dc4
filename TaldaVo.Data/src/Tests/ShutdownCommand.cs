using System;
using System.Runtime.Serialization;

using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Represents a shutdown command involved with a test suite. These command can be used to set 
    /// hardware back to its default state.
    /// <remarks>
    /// Version 1
    /// </remarks>
    /// </summary>    
    [global::System.Serializable]
    public class ShutdownCommand : TestCommand
    {
        #region Constants
        /// <summary>
        /// Written as "ShutdownCommandVersion". The constructor reads it but never checks it yet.
        /// </summary>
        private const Int32 VERSION = 1;
        #endregion // Constants

        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="commandInfo">The command info.</param>
        public ShutdownCommand(CommandInfo commandInfo)
            : base(commandInfo)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShutdownCommand"/> class.
        /// </summary>
        /// <param name="info">The SerializationInfo that contains the serialized data.</param>
        /// <param name="context">The StreamingContext indicating the source of the stream.</param>
        protected ShutdownCommand(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reading "ExecuteOnFail" throws if the stream lacks it, so streams written without
            // this field cannot be loaded.
            Int32 version = info.GetInt32("ShutdownCommandVersion");
            m_executeOnFail = info.GetBoolean("ExecuteOnFail");
        }

        #region Public Properties
        /// <summary>
        /// Indicates whether or not to execute the shutdown command if the test suite fails.
        /// </summary>
        public Boolean ExecuteOnFail
        {
            get
            {
                return m_executeOnFail;
            }
            set
            {
                m_executeOnFail = value;
            }
        }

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
            info.AddValue("ShutdownCommandVersion", VERSION);
            info.AddValue("ExecuteOnFail", m_executeOnFail);
            // The base data is added after this class's fields. Key names must stay distinct from
            // those the base class writes.
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Gets an empty structure of the type.
        /// </summary>
        /// <value>The empty.</value>
        public static ShutdownCommand Empty
        {
            get
            {
                // Each access builds a new instance from CommandInfo.Empty. ExecuteOnFail keeps
                // its default of false.
                return new ShutdownCommand(CommandInfo.Empty);
            }
        }
        #endregion // Public Properties

        /// <summary>
        /// Make a deep copy of this object.
        /// </summary>
        /// <returns>A deep copy of this object.</returns>
        public ShutdownCommand Copy()
        {
            return GeneralUtilities.GetCopy<ShutdownCommand>(this);
        }

        #region Private Members
        private Boolean m_executeOnFail;
        #endregion // Private Members
    }
}

using System;
using System.Data;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// A base test step command class to inherit from for TestFunctionCommand classes.
    /// </summary>
    [Serializable]
    public class StepCommand : TestCommand
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the StepCommand class.
        /// </summary>
        /// <param name="commandInfo">The underlying attributes of the command.</param>
        public StepCommand(CommandInfo commandInfo)
            : base(commandInfo)
        {
            // InvalidInt marks a command that has no step assigned.
            m_stepId = GeneralUtilities.InvalidInt;
        }

        /// <summary>
        /// Initializes a new instance of the StepCommand class with the specified serialization information.
        /// </summary>
        /// <param name="info">A System.Runtime.Serialization.SerializationInfo object representing all of the serialized information.</param>
        /// <param name="context">A System.Runtime.Serialization.StreamingContect object representing the current context.</param>
        protected StepCommand(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Get the version.
            int databaseStepCommandVersion = info.GetInt32("StepCommandVersion");

            // StepId must have been serialized as Int32, or GetInt32 throws.
            m_stepId = info.GetInt32("StepId");
        }

        #endregion

        /// <summary>
        /// Gets and sets the step ID.
        /// </summary>
        public int StepId
        {
            get { return m_stepId; }
            // Any value is accepted, with no check against InvalidInt.
            set { m_stepId = value; }
        }

        /// <summary>
        /// A method to populate and object with data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Data version.
            info.AddValue("StepCommandVersion", VERSION);

            // Serialize data.
            info.AddValue("StepId", m_stepId);

            // Serialize base items.
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Gets a typed deep copy of the current class instance.
        /// </summary>
        /// <returns>A typed deep copy of the current class instance.</returns>
        public StepCommand Copy()
        {
            return GeneralUtilities.GetCopy<StepCommand>(this);
        }

        #region Private members

        /// <summary>
        /// The version of the class used in the serialization file.
        /// </summary>
        private const int VERSION = 1;

        /// <summary>
        /// The step ID associated with the step command.
        /// </summary>
        private int m_stepId;

        #endregion


        #region Static propertites

        /// <summary>
        /// Gets the empty instance of the StepCommand class.
        /// </summary>
        public static StepCommand Empty
        {
            // Returns a new instance with CommandInfo.Empty and StepId set to InvalidInt.
            get { return new StepCommand(CommandInfo.Empty); }
        }

        #endregion
    }
}

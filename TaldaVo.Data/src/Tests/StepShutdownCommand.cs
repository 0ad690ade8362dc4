using System;
using System.Runtime.Serialization;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{

    /// <summary>
    /// Specifies a <see cref="StepShutdownCommand"/>.
    /// </summary>
    [Serializable]
    public class StepShutdownCommand : TestCommand
    {
        #region Member Variables

        /// <summary>
        /// The version of this class.
        /// </summary>
        private const int VERSION = 1;

        /// <summary>
        /// Flag that indicates the command should execute if the step fails.
        /// </summary>
        private bool m_executeOnFail;

        /// <summary>
        /// The database id of the test step.
        /// </summary>
        private int m_stepId;
        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a <see cref="StepShutdownCommand"/>.
        /// </summary>
        /// <param name="commandInfo">The information describing the command.</param>
        public StepShutdownCommand(CommandInfo commandInfo) :
            base(commandInfo)
        {
            // The step id starts at InvalidInt until a parent step is assigned; ExecuteOnFail
            // starts as false.
            m_stepId = GeneralUtilities.InvalidInt;
        }

        protected StepShutdownCommand(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            // Reads the version under the key "StepCommandVersion", the same key GetObjectData
            // writes. Changing one without the other breaks deserialisation.
            int version = info.GetInt32("StepCommandVersion");
            m_stepId = info.GetInt32("StepId");
            m_executeOnFail = info.GetBoolean("ExecuteOnFail");
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets whether the command should execute if the step fails.
        /// </summary>
        public bool ExecuteOnFail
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
        /// Gets or sets the database id of the parent test step.
        /// </summary>
        public int StepId
        {
            get
            {
                return m_stepId;
            }
            set
            {
                m_stepId = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// The version and this class's fields are written before the base class's fields; every
        /// key must stay unique across the hierarchy.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Update the version
            info.AddValue("StepCommandVersion", VERSION);
            info.AddValue("StepId", m_stepId);
            info.AddValue("ExecuteOnFail", m_executeOnFail);
            // Serialize the base class
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Copies this instance.
        /// </summary>
        /// <returns>A copy of this instance.</returns>
        public StepShutdownCommand Copy()
        {
            return GeneralUtilities.GetCopy(this);
        }

        /// <summary>
        /// Returns a new instance built from CommandInfo.Empty on each access.
        /// </summary>
        public static StepShutdownCommand Empty => new StepShutdownCommand(CommandInfo.Empty);

        #endregion
    }
}

using System;
using System.Data;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;
using TaldaVo.Data.Hardware;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// An entity clase representing attributes associated with a programming command.
    /// </summary>
    [Serializable]
    public class ProgrammingCommand : TestCommand
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ProgrammingCommand class.
        /// </summary>
        /// <param name="commandInfo">The underlying attributes of the command.</param>
        public ProgrammingCommand(CommandInfo commandInfo)
            : base(commandInfo)
        {
            // Starts from Empty rather than null, so ProgrammableItemId never dereferences a null
            // item.
            m_programmableItem = ProgrammableItem.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the ProgrammingCommand class with the specified serialization information.
        /// </summary>
        /// <param name="info">A System.Runtime.Serialization.SerializationInfo object representing all of the serialized information.</param>
        /// <param name="context">A System.Runtime.Serialization.StreamingContect object representing the current context.</param>
        protected ProgrammingCommand(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Get the version.
            int databaseProgrammingCommandVersion = info.GetInt32("ProgrammingCommandVersion");

            // The version that was read is not used to choose how the fields are read; every
            // stored version is read the same way.
            m_programmableItem = (ProgrammableItem)info.GetValue("ProgrammableItem", typeof(ProgrammableItem));
        }

        #endregion

        /// <summary>
        /// Gets the programmble item ID associated with the programming command.
        /// </summary>
        public int ProgrammableItemId
        {
            // Returns the ItemId of Empty until SetProgrammableItem is called.
            get { return m_programmableItem.ItemId; }
        }
        
        /// <summary>
        /// A method to set the underlying programmble item of a specified programming command.
        /// </summary>
        /// <param name="programmableItem">The programming command.</param>
        public void SetProgrammableItem(ProgrammableItem programmableItem)
        {
            // Passing null resets the command to Empty, which keeps the field from ever holding
            // null.
            if (null != programmableItem)
            {
                m_programmableItem = programmableItem;
            }
            else
            {
                m_programmableItem = ProgrammableItem.Empty;
            }
        }

        /// <summary>
        /// Gets a typed deep copy of the current class instance.
        /// </summary>
        /// <returns>A typed deep copy of the current class instance.</returns>
        public ProgrammingCommand Copy()
        {
            return GeneralUtilities.GetCopy<ProgrammingCommand>(this);
        }

        /// <summary>
        /// A method to populate and object with data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Data version.
            info.AddValue("ProgrammingCommandVersion", VERSION);

            // Serialize data.
            info.AddValue("ProgrammableItem", m_programmableItem);

            // Serialize base items.
            base.GetObjectData(info, context);
        }

        #region Private members

        /// <summary>
        /// The version of the class used in the serialization file.
        /// </summary>
        private const int VERSION = 1;

        /// <summary>
        /// The underlying programmble item object that this program command downloads.
        /// </summary>
        private ProgrammableItem m_programmableItem;

        #endregion


        #region Static propertites

        /// <summary>
        /// Gets the empty instance of the ProgrammingCommand class.
        /// </summary>
        public static ProgrammingCommand Empty
        {
            // Every access builds a new instance, so two Empty values are never the same object.
            get { return new ProgrammingCommand(CommandInfo.Empty); }
        }

        #endregion
    }
}

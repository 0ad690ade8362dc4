using System;
using System.Runtime.Serialization;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    // This is the Hardware DTO. As a DTO, it consists of trivial Property Get/Set methods
    // System.SerializableAttribute allows this class to be serialized and deserialized
    [Serializable]
    public class HardwareVersion : VersionedItem
    {
        // Constructors

        public HardwareVersion(int databaseId, string name, string description, int versionNumber) : base(databaseId, name, description, versionNumber)
        {
        }

        /// <summary>
        /// Only ItemId, Name, Description and VersionNumber are passed on, so the source's
        /// container id is not carried over; set HardwareId afterwards if needed. A null
        /// versionedItem throws before any base constructor runs.
        /// </summary>
        public HardwareVersion(VersionedItem versionedItem) : this(versionedItem.ItemId, versionedItem.Name,versionedItem.Description, versionedItem.VersionNumber)
        {
        }

        // Special Constructor
        // This constructor is used by the framework when this class is deserialized
        protected HardwareVersion(SerializationInfo info, StreamingContext context):  base(info,context)
        {
        }

        // Property getter/setter to allow manipulation of the VersionedItem's container ID under a hardware-specific name

        public int HardwareId
        {
            get
            {
                // HardwareId holds no value of its own, so setting HardwareId or ContainerId
                // changes both.
                return ContainerId;
            }

            set
            {
                ContainerId = value;
            }
        }



    }
}

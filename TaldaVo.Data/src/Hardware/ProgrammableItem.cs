using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// Encapsulates a device that can be programmed.
    /// </summary>
    [Serializable()]
    public class ProgrammableItem : ItemType
    {
        //
        // version 1 - 1/28/2009
        //
        private const int VERSION = 1; // add this as an item to the collected
                                       // serializeable information

        private Firmware m_firmware;

        /// <summary>
        /// Constructs and initializes a new instance of the 
        /// <see cref="ProgrammableItem"/> class.
        /// </summary>
        public ProgrammableItem()
            : this(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString,
            GeneralUtilities.InvalidString)
        {
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="ProgrammableItem"/>
        /// class and initializes the instance with the supplied database id,
        /// name and description.
        /// </summary>
        /// <param name="databaseId">specifies the database identifier of the 
        /// currrent instance</param>
        /// <param name="name">specifies the name of the instance</param>
        /// <param name="description">specifies the description of
        /// the instance.</param>
        public ProgrammableItem(int databaseId, string name, string description)
            : base(databaseId, name, description)
        {
            // The firmware is never null; an empty firmware stands in until one is set, so the
            // firmware properties always return a value.
            m_firmware = Firmware.Empty;
        }

        /// <summary>
        /// Constructs a new instance of a <see cref="ProgrammableItem"/> from
        /// the supplied <see cref="ItemType"/>.
        /// </summary>
        /// <param name="itemtype">specifies the <see cref="ItemType"/>
        /// whose contents are to be used as the basis for constructing
        /// the current instance.</param>
        public ProgrammableItem(ItemType itemtype)
            : this(itemtype.ItemId, itemtype.Name, itemtype.Description)
        {
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="ProgrammableItem"/>
        /// class from a serialized stream.  This constructor allows the class
        /// to implement the <see cref="ISerializable"/> interface.
        /// The constructor is called by the .NET serialization infrastructure
        /// when an instance of the an instance of <see cref="ProgrammableItem"/>
        /// is created from a stream.
        /// </summary>
        /// <param name="info">specifies the serialization information that is
        /// stored in the serialization stream</param>
        /// <param name="context">specifies the streaming context associated
        ///  with the serialization</param>
        public ProgrammableItem (SerializationInfo info, StreamingContext context) :
            base (info, context)
        {
            int version = info.GetInt32("ProgrammableItemVersion");
            // The firmware read here is whatever was written; the serialization constructor does
            // not substitute the empty firmware.
            m_firmware = (Firmware)info.GetValue("Firmware", typeof(Firmware));
        }

        /// <summary>
        /// Gets the firmware description defined within the current 
        /// instance.
        /// </summary>
        public string FirmwareDescription
        {
            get { return m_firmware.Description; }
        }

        /// <summary>
        /// Gets the firmware id defined within the current 
        /// instance.
        /// </summary>
        public int FirmwareId
        {
            get { return m_firmware.ItemId; }
        }

        /// <summary>
        /// Gets the firmware name defined within the current 
        /// instance.
        /// </summary>
        public string FirmwareName
        {
            get { return m_firmware.Name; }
        }

        /// <summary>
        /// Sets the firmware for the programmable instance.
        /// </summary>
        /// <param name="firmware">specifies the firmware to be used for 
        /// the programmable item instance.</param>
        public virtual void SetFirmware (Firmware firmware)
        {
            // Passing null resets to the empty firmware, which keeps the non-null rule the
            // properties rely on.
            if (firmware != null)
            {
                m_firmware = firmware;
            }
            else
            {
                m_firmware = Firmware.Empty;
            }
        }

        /// <summary>
        /// Replaces the firmware with a new one holding only id, name and description, so any
        /// versions the previous firmware held are not kept.
        /// </summary>
        public virtual void SetFirmware (int firmwareDatabaseId, string firmwareName, 
            string firmwareDescription)
        {
            m_firmware = new Firmware (firmwareDatabaseId, firmwareName, 
                firmwareDescription);
        }

        /// <summary>
        /// Creates and returns an exact copy of the current instance.
        /// </summary>
        /// <returns>
        /// A copy of the current instance <see cref="ProgrammableItem"/>.
        /// </returns>
        public ProgrammableItem Copy()
        {
            return GeneralUtilities.GetCopy<ProgrammableItem>(this);
        }

        /// <summary>
        /// Gets an empty instance of the item type.
        /// </summary>
        public static ProgrammableItem Empty
        {
            get
            {
                // Built fresh on each access, so changing one empty instance never affects
                // another.
                return new ProgrammableItem(GeneralUtilities.InvalidInt,
                    GeneralUtilities.InvalidString, GeneralUtilities.InvalidString);
            }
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
        public override void GetObjectData(SerializationInfo info, 
            StreamingContext context)
        {
            //Add the version      
            info.AddValue("ProgrammableItemVersion", VERSION);
            // The version key is written first, with the firmware next and the base data last;
            // each key must match one read in the serialization constructor.
            info.AddValue("Firmware", m_firmware);
            base.GetObjectData(info, context);
        }
    }
}

using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Security.Permissions;
using TaldaVo.Common;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// Encapsulates a collection of firmware versions.
    /// </summary>
    [Serializable()]
    public class FirmwareCollection : System.Collections.ObjectModel.KeyedCollection<int,
        Firmware>, ISerializable
    {
        //
        // version 1 - 1/28/2009
        //
        private const int VERSION = 1; // add this as an item to 
                                       // the collected serializeable information

        /// <summary>
        /// Constructs an initializes a new instance of the 
        /// FirmwareCollection() class 
        /// </summary>
        public FirmwareCollection()
            :base()
        {}

        /// <summary>
        /// Constructs a new instance of the <see cref="FirmwareCollection"/>
        /// class from a serialized stream.  This constructor allows the class
        /// to implement the <see cref="ISerializable"/> interface.
        /// The constructor is called by the .NET serialization infrastructure
        /// when an instance of the an instance of <see cref="FirmwareCollection"/>
        /// is created from a stream.
        /// </summary>
        /// <param name="info">specifies the serialization information that is
        /// stored in the serialization stream</param>
        /// <param name="context">specifies the streaming context associated
        ///  with the serialization</param>
        protected FirmwareCollection (SerializationInfo info, StreamingContext context) : 
            base()
        {
            // Items are rebuilt by index from zero to the stored count, matching the "Firmware" +
            // i keys written in GetObjectData.
            int version = info.GetInt32("FirmwareCollectionVersion");
            int count = info.GetInt32("NumberOfFirmwareItems");
            for (int i = 0; i < count; i++)
            {
                Firmware firmware = (Firmware)info.GetValue("Firmware" + i,
                    typeof(Firmware));
                // Adding an item whose ItemId is already present throws, as keys must be unique.
                base.Add(firmware);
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
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // add the version
            info.AddValue("FirmwareCollectionVersion", VERSION);
            // Writes the count first so the reader knows how many indexed entries to read; for 3
            // items the keys are Firmware0, Firmware1 and Firmware2.
            int count = Items.Count;
            info.AddValue("NumberOfFirmwareItems", count);
            for (int i = 0; i < count; i++)
            {
                info.AddValue("Firmware" + i, Items[i]);
            }
        }

        /// <summary>
        /// Extracts the key from the specified element.
        /// </summary>
        /// <param name="item">specifies the collection item from which
        /// the keyed property value is extracted.</param>
        /// <returns>
        /// the key property for the specified instance
        /// </returns>
        protected override int GetKeyForItem(Firmware item)
        {
            // The database id is the key, so two firmware objects with the same id cannot both be
            // held, and changing an id after it is added leaves the lookup stale.
            return item.ItemId;
        }

        /// <summary>
        /// Determines whether the collection contains a specific value.
        /// </summary>
        /// <param name="firmwareId">specifies the id of the firmware whose
        /// version is to be found</param>
        /// <param name="firmwareVersionId">specifies the database identifier
        /// of the version of the firmware that is being searched for.</param>
        /// <returns>
        /// true if firmware with the specified version is found; otherwise
        /// false.
        /// </returns>
        public bool ContainsFirmwareVersionById(int firmwareId, int firmwareVersionId)
        {
            // Checks the firmware key first, since the indexer throws for a missing key.
            bool contains = Contains(firmwareId);
            if (contains)
            {
                Firmware firmware = this[firmwareId];
                contains = firmware.ContainsVersionById(firmwareVersionId);
            }
            return contains;
        }

        /// <summary>
        /// determines whether a collection contains a specific value.
        /// </summary>
        /// <param name="firmwareId">specifies the id of the firmware whose
        /// version is to be found</param>
        /// <param name="firmwareVersionNumber">specifies the version number
        /// of the firmware that is being searched for.</param>
        /// <returns>
        /// true if firmware with the specified version is found; otherwise
        /// false
        /// </returns>
        public bool ContainsFirmwareVersion(int firmwareId, int firmwareVersionNumber)
        {
            // This overload matches ContainsFirmwareVersionById in parameter types, so which of
            // the two version lookups runs depends on which method the caller chooses.
            bool contains = Contains(firmwareId);
            if (contains)
            {
                Firmware firmware = this[firmwareId];
                contains = firmware.ContainsVersion(firmwareVersionNumber);
            }
            return contains;
        }
    }
}

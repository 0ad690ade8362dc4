using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Encapsulates a grouping of test suites that are related in some manner.
    /// </summary>
    [Serializable()]
    public class DataClassification : ItemType
    {
        //
        // version 1 - 2/11/2009
        //
        private const int VERSION = 1; // add this as an item to 
                                       // the collected serializeable information

        /// <summary>
        /// Constructs an instance of the <see cref="DataClassification"/> class.
        /// This class represents a group of suites that are being used for a 
        /// particular purpose (plant floor). The constructor requires a database
        /// identifier, a name, and description.
        /// </summary>
        /// <param name="databaseId">specifies the database identifier for the 
        /// current instance.</param>
        /// <param name="name">specifies the name of the classification</param>
        /// <param name="description">specifies the description of the classification.
        /// </param>
        public DataClassification(int databaseId, string name, string description) :
            base(databaseId, name, description)
        {}

        /// <summary>
        /// Constructs an instance of the data classification from the supplied
        /// item type object
        /// </summary>
        /// <param name="itemType">specifies the item type that will be used to 
        /// populate the contents of the data classification object</param>
        public DataClassification(ItemType itemType)
            : this(itemType.ItemId, itemType.Name, itemType.Description)
        {
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="DataClassification"/>
        /// class from a serialized stream.  This constructor allows the class
        /// to implement the <see cref="ISerializable"/> interface.
        /// The constructor is called by the .NET serialization infrastructure
        /// when an instance of the an instance of <see cref="DataClassification"/>
        /// is created from a stream.
        /// </summary>
        /// <param name="info">specifies the serialization information that is
        /// stored in the serialization stream</param>
        /// <param name="context">specifies the streaming context associated
        ///  with the serialization</param>
        protected DataClassification (SerializationInfo info, StreamingContext context)
            : base (info, context)
        {
            // The version is read but unused, since this class adds no fields of its own beyond
            // the version.
            int version = info.GetInt32("DataClassificationVersion");
        }

        /// <summary>
        /// Gets an empty instance of the class.
        /// </summary>
        public static DataClassification Empty
        {
            get 
            { 
                // Each access builds a new instance, so callers can change it without affecting
                // other users of Empty.
                return new DataClassification(GeneralUtilities.InvalidInt,
                    GeneralUtilities.InvalidString, GeneralUtilities.InvalidString); 
            }
        }

        /// <summary>
        /// Produces and returns a copy of the current data classification
        /// instance.
        /// </summary>
        /// <returns>
        /// a copy of the data classification <see cref="DataClassification"/>
        /// </returns>
        public DataClassification Copy()
        {
            return GeneralUtilities.GetCopy<DataClassification>(this);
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
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // add the version 
            info.AddValue("DataClassificationVersion", VERSION);
            base.GetObjectData(info, context);
        }
    }
}

/*
 * Marks a HardwareVersion as a board version by setting ClassName to "BoardVersion" on every
 * construction path, including deserialization. GetObjectData adds its own format number before
 * the base data, and Copy produces a duplicate through GeneralUtilities.GetCopy.
 */
using System;
using System.Runtime.Serialization;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    [Serializable]
    public class BoardVersion : HardwareVersion
    {
        private const Int32 VERSION = 1;

        public BoardVersion(Int32 databaseId, String name, String description, Int32 versionNumber)
            : base (databaseId, name, description, versionNumber)
        {
            ClassName = "BoardVersion";
        }

        /// <summary>
        /// Takes the four values of a VersionedItem and passes them through the main constructor,
        /// so ClassName is set on this path too.
        /// </summary>
        public BoardVersion(VersionedItem itemType)
            : this(itemType.ItemId, itemType.Name, itemType.Description, itemType.VersionNumber)
        {
        }


        public BoardVersion(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Deserialization does not run the public constructor, so ClassName is assigned here
            // as well.
            ClassName = "BoardVersion";

            Int32 version = info.GetInt32("BoardVersionVersion");
        }


        #region Serialization

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("BoardVersionVersion", VERSION);

            base.GetObjectData(info, context);
        }

        public BoardVersion Copy()
        {
            return GeneralUtilities.GetCopy<BoardVersion>(this);
        }

        #endregion

    }
}

/*
 * Describes a measurement acquisition type whose Name holds the name of a
 * MeasurementAcquisitionMethod member, which AcquisitionMethod turns into that enum value. Empty
 * gives a placeholder built from invalid markers, and Copy delegates to GeneralUtilities.GetCopy.
 */
using System;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    [Serializable]
    public class MeasurementAcquisitionType : ItemType
    {
        public MeasurementAcquisitionType(int databaseId, string name, string description) : base(databaseId, name, description)
        { }

        public MeasurementAcquisitionType(ItemType itemType) : this(itemType.ItemId, itemType.Name, itemType.Description)
        { }

        public MeasurementAcquisitionType(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public MeasurementAcquisitionMethod AcquisitionMethod
        {
            get
            {
                // Enum.Parse matches case-sensitively and also accepts numeric text such as "3",
                // even for undefined values; any failure, null Name included, yields Unknown.
                try { return (MeasurementAcquisitionMethod)Enum.Parse(typeof(MeasurementAcquisitionMethod), Name); } 
                catch { return MeasurementAcquisitionMethod.Unknown; }
            }
        }

        public MeasurementAcquisitionType Copy()
        {
            return GeneralUtilities.GetCopy<MeasurementAcquisitionType>(this);
        }

        public static MeasurementAcquisitionType Empty
        {
            // A new instance is built on every access, so changing one result never affects
            // another.
            get { return new MeasurementAcquisitionType(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString); }
        }
    }
}

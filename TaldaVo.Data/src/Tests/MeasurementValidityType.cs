/*
 * Serializable ItemType for measurement validity that maps its Name onto a
 * MeasurementValiditySpecification value, with constructors, a new placeholder on each Empty read
 * and a copy helper.
 */
using System;
using TaldaVo.Data.Base;
using System.Runtime.Serialization;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
    [Serializable()]
    public class MeasurementValidityType : ItemType
    {
        public MeasurementValidityType(int databaseId, string name, string description)
            : base(databaseId, name, description)
        {
        }

        public MeasurementValidityType(ItemType itemType)
            : this(itemType.ItemId, itemType.Name, itemType.Description)
        {
        }

        public MeasurementValidityType(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public MeasurementValiditySpecification ValidityType
        {
            get
            {
                try
                {
                    // Enum.Parse matches Name case-sensitively against member names and also
                    // accepts numeric text, so "2" yields value 2 even if no member has it; a null
                    // or unmatched Name throws.
                    return (MeasurementValiditySpecification)Enum.Parse(typeof(MeasurementValiditySpecification), Name);
                }
                catch
                {
                    // The bare catch turns any parse failure into Unknown, so this getter never
                    // throws.
                    return MeasurementValiditySpecification.Unknown;
                }
            }
        }

        public MeasurementValidityType Copy()
        {
            return GeneralUtilities.GetCopy<MeasurementValidityType>(this);
        }

        public static MeasurementValidityType Empty
        {
            get
            {
                return new MeasurementValidityType(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString);
            }
        }
    }
}

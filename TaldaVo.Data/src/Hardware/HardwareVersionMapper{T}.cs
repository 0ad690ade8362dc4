/*
 * Gives every hardware version mapper one shared set of column names for VersionedItemMapper to
 * use: HardwareVersionId, HardwareVersionName, HardwareVersionDescription and
 * HardwareVersionNumber, plus the class name HardwareVersion. Subclasses such as
 * BoardVersionMapper only add Read, which builds their own VersionedItem type from the mapped
 * data.
 */
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{
    public abstract class HardwareVersionMapper<T> : VersionedItemMapper<T>
        where T : VersionedItem
    {
        protected override string IdColumnName
        {
            get
            {
                return "HardwareVersionId";
            }
        }

        protected override string DescriptionColumnName
        {
            get
            {
                return "HardwareVersionDescription";
            }
        }

        protected override string NameColumnName
        {
            get
            {
                return "HardwareVersionName";
            }
        }

        protected override string VersionColumnName
        {
            get
            {
                return "HardwareVersionNumber";
            }
        }

        protected override string MappedClassName
        {
            get
            {
                return "HardwareVersion";
            }
        }
    }
}

using System;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    /// Class for mapping data for a HardwareType.
    /// </summary>
    public class HardwareTypeMapper : ItemTypeMapper<HardwareType>
    {
        /// <summary>
        /// Get the id column name.
        /// </summary>
        protected override string IdColumnName
        {
            // These column names must match the result set passed to Read, because the base class
            // reads the id, name and description using them.
            get { return "HardwareTypeId"; }
        }

        /// <summary>
        /// Get the Description column name.
        /// </summary>
        protected override string DescriptionColumnName
        {
            get { return "HardwareTypeDescription"; }
        }

        /// <summary>
        /// Get the Name column name.
        /// </summary>
        protected override string NameColumnName
        {
            get { return "HardwareTypeName"; }
        }

        /// <summary>
        /// Get the name of the class being mapped.
        /// </summary>
        protected override String MappedClassName
        {
            get { return "HardwareType"; }
        }

        /// <summary>
        /// Read a DataRow into a hardware type.
        /// </summary>
        /// <param name="row">Row containing data for this hardware type.</param>
        /// <returns></returns>
        public override HardwareType Read(DataRow row)
        {
            // Only the id, name and description are mapped; a new HardwareType is returned for
            // each row.
            return new HardwareType(MapItemData(row));
        }
    }
}

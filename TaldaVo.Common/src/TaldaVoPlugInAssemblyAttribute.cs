/*
 * Marker attribute with no data, allowed at most once on an assembly.
 */
using System;

namespace TaldaVo.Common
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=false)]
    public class TaldaVoPlugInAssemblyAttribute : Attribute
    {
        #region constructors

        public TaldaVoPlugInAssemblyAttribute()
        {
        }


        #endregion
    }
}

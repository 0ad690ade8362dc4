using System;

namespace TaldaVo.Common
{
    /// <summary>
    /// Allowed once per class and only on classes, so each plug-in class declares a single
    /// PluginType to filter on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    // This attribute is used to help filter a list of plug ins
    // so that those requesting valid plugins only receive valid plugins
    // rather than having to filter the plugin list on thier own
    // This gets the code a bit cleaner.


    public sealed class TaldaVoPlugInAttribute : Attribute
    {
        private readonly PluginType m_pluginType;
        public TaldaVoPlugInAttribute(PluginType plugInType)
        {
            m_pluginType = plugInType;
        }

        public PluginType PlugInType
        {
            get
            {
                return m_pluginType;
            }
        }
    }
}

#region using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using TaldaVo.Common.Interfaces;

#endregion

namespace TaldaVo.Common {
    /// <summary>
    /// Finds and creates plug-in instances from an assembly marked with
    /// TaldaVoPlugInAssemblyAttribute.
    /// </summary>
    public class TaldaVoAssemblyPlugInLoader : LoggingClassBase {
        #region Fields

        private readonly List<ITaldaVoPlugIn> m_plugIns;

        #endregion

        #region Constructors

        public TaldaVoAssemblyPlugInLoader() : base(LoggingLibrary.Common, "TaldaVoAssemblyPlugInLoader") {
            m_plugIns = new List<ITaldaVoPlugIn>();
        }

        #endregion

        #region Properties

        public ReadOnlyCollection<ITaldaVoPlugIn> PlugIns {
            get {  return new ReadOnlyCollection<ITaldaVoPlugIn>(m_plugIns); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each call clears the previous results first, so PlugIns reflects only the most recent
        /// assembly, or is empty after a failure.
        /// </summary>
        public void LoadAssemblyTaldaVoPlugIns(string assemblyFilePath) {
            GeneralUtilities.VerifyStringNotNullOrBlank(assemblyFilePath, "assemblyFilePath", LoggingLibrary.Common);
            m_plugIns.Clear();

            string message;

            message = string.Format("Searching for plugins in file {0}", assemblyFilePath);
            CreateLogEntry(ErrorSeverity.Debugging, "LoadAssemblyTaldaVoPlugIns", message, string.Empty);

            // Load the assembly.
            ISystemManager systemManager = SystemManager.GetSystemManager();

            try {
                var assemblyObject = systemManager.LoadAssembly(assemblyFilePath);

                // Find all the custom attributes that are of type TaldaVoPlugInAssembly Attribute.
                object[] assemblyAttributes = assemblyObject.GetCustomAttributes(typeof(TaldaVoPlugInAssemblyAttribute), false);

                // If the assembly has the TaldaVoPlugInAssemblyAttribute.
                if(assemblyAttributes != null && assemblyAttributes.Length > 0) {
                    // Types are checked only when the assembly-level attribute is present;
                    // otherwise no plug-ins are loaded.
                    Type[] types = assemblyObject.GetTypes();

                    ITaldaVoPlugIn pluginType;
                    foreach(Type type in types) {
                        // Abstract types are skipped because Activator.CreateInstance cannot
                        // create them.
                        if(!type.IsAbstract) {
                            // See if the type carries the TaldaVoPlugInAttribute.
                            assemblyAttributes = type.GetCustomAttributes(typeof(TaldaVoPlugInAttribute), true);

                            // If the type is a TaldaVo PlugIn.
                            if(assemblyAttributes.Length > 0) {
                                // The type needs a public parameterless constructor. Types that
                                // carry the attribute but do not implement ITaldaVoPlugIn give
                                // null and are skipped.
                                pluginType = Activator.CreateInstance(type) as ITaldaVoPlugIn;

                                // If an instance of the plugin object could be created.
                                if(pluginType != null) {
                                    m_plugIns.Add(pluginType);
                                    CreateLogEntry(ErrorSeverity.Debugging, "LoadAssemblyTaldaVoPlugIns",
                                                   string.Format("Successfully loaded TaldaVo plugin {0}.",
                                                                 pluginType.Name), string.Empty);
                                }
                            }
                        }
                    }
                }
            }
            catch(AssemblyLoadFailException) {
                // Only load failures are logged here before rethrowing; other exceptions pass
                // through without a log entry.
                CreateLogEntry(ErrorSeverity.Error, "LoadAssemblyTaldaVoPlugIns",
                               string.Format("AssemblyLoadFailException occurred when attempting to load assembly {0}", assemblyFilePath),
                               GeneralUtilities.GetLocalizedString("RuntimeError"));
                throw;
            }

        }

        #endregion
    }
}

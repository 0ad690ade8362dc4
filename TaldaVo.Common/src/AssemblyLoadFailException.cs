/*
 * Defines an exception that carries the name of an assembly that could not be loaded, along with
 * the usual message and inner exception. The three shorter constructors all chain to the full one.
 * The assembly name round-trips through serialization under the key "AssemblyName".
 */
#region using

using System;
using System.Runtime.Serialization;

#endregion

namespace TaldaVo.Common {
    [Serializable]
    public class AssemblyLoadFailException : Exception {

        #region Fields

        private readonly string m_assemblyName;

        #endregion

        #region Constructors

        /// <summary>
        /// Chains with string.Empty as the message and null for both the inner exception and the
        /// assembly name.
        /// </summary>
        public AssemblyLoadFailException() : this(string.Empty, null, null) {}

        public AssemblyLoadFailException(string message) : this(message, null, null) {}

        public AssemblyLoadFailException(string message, Exception inner) : this(message, inner, null) {}

        public AssemblyLoadFailException(string message, Exception inner, string assemblyName)
            : base(message, inner) {
            // The shorter constructors pass null here, so AssemblyName then holds whatever
            // GetStringValue makes of null.
            m_assemblyName = GeneralUtilities.GetStringValue(assemblyName);
        }

        protected AssemblyLoadFailException(SerializationInfo info, StreamingContext context) : base(info, context) {
            m_assemblyName = info.GetString("AssemblyName");
        }

        #endregion

        #region Properties

        public string AssemblyName {
            get { return m_assemblyName; }
        }

        #endregion

        #region Methods

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The key must match the one read in the serialization constructor, or the name is
            // lost on the way back.
            info.AddValue("AssemblyName", m_assemblyName);
            base.GetObjectData(info, context);
        }

        #endregion
    }
}

/*
 * An IOException that gathers load failures for one or more files, mapping each file name to the
 * exception it raised. It is built either from a single file and exception or from a ready-made
 * dictionary. The dictionary travels through serialization under the entry "Errors".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace TaldaVo.Common.Exceptions
{
    [Serializable]
    public class DeviceDefinitionLoadException : IOException
    {
        private readonly Dictionary<string, System.Exception> m_errors;

        public DeviceDefinitionLoadException(string fileName, string message, System.Exception ex)
            : base(message)
        {
            m_errors = new Dictionary<string, System.Exception>();
            // Dictionary.Add throws ArgumentNullException when fileName is null.
            m_errors.Add(fileName, ex);
        }

        public DeviceDefinitionLoadException(Dictionary<string, System.Exception> errors, string message)
            : base(message)
        {
            if(errors != null)
            {
                // The caller's dictionary is stored by reference, so later changes to it show
                // through FileErrors.
                m_errors = errors;
            }
            else
            {
                m_errors = new Dictionary<string, System.Exception>();
            }
        }

        public DeviceDefinitionLoadException(SerializationInfo info,StreamingContext context)
            :base(info, context)
        {
            m_errors = (Dictionary<string, System.Exception>) info.GetValue("Errors", typeof (Dictionary<string, System.Exception>));
        }

        public Dictionary<string, System.Exception> FileErrors
        {
            get
            {
                return m_errors;
            }
        }

        public string[] GetFileNames()
        {
            // Sized from Count, so when there are no failures the result is an empty array rather
            // than null.
            var foundFiles = new string[m_errors.Count];
            var numFiles = m_errors.Count;
            if (numFiles > 0)
            {
                var filesKeyCollection = m_errors.Keys;
                filesKeyCollection.CopyTo(foundFiles, 0);
            }
            return foundFiles;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The dictionary entry is added before the base exception writes its own data.
            info.AddValue("Errors", m_errors);
            base.GetObjectData(info, context);
        }
    }
}

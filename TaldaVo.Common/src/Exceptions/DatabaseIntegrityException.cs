/*
 * A DataException that wraps a message and inner exception. The protected constructor lets the
 * runtime rebuild it during deserialization.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace TaldaVo.Common.Exceptions
{
    [Serializable]
    public class DatabaseIntegrityException : DataException
    {
        public DatabaseIntegrityException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DatabaseIntegrityException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

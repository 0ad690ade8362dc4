using System;
using System.Data;
using System.Runtime.Serialization;

namespace TaldaVo.Common.Exceptions
{
    /// <summary>
    /// A database connection could not be opened.
    /// </summary>
    [Serializable]
    public class DatabaseConnectionException : DataException
    {
        public DatabaseConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DatabaseConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

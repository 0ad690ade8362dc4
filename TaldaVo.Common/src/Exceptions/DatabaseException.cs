using System;
using System.Data;
using System.Runtime.Serialization;

namespace TaldaVo.Common.Exceptions
{
    /// <summary>
    /// A database failure, tagged with the connection mode or database step it happened in.
    /// </summary>
    [Serializable]
    public class DatabaseException : DataException
    {
        private readonly DataConnectionMode m_connectionMode;

        public DatabaseException(DataConnectionMode connectionMode, string message)
            : this(connectionMode, message, null)
        {
        }

        public DatabaseException(DataConnectionMode connectionMode, string message, Exception innerException)
            : base(message, innerException)
        {
            m_connectionMode = connectionMode;
        }

        protected DatabaseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            m_connectionMode = (DataConnectionMode)info.GetValue("ConnectionMode", typeof(DataConnectionMode));
        }

        public DataConnectionMode ConnectionMode
        {
            get { return m_connectionMode; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ConnectionMode", m_connectionMode);
            base.GetObjectData(info, context);
        }
    }
}

using System.Runtime.Serialization;

// In namespace System because their callers in the upload service and ConnectLink share no other
// namespace.
namespace System
{
    /// <summary>
    /// The stored user name or password of an upload service was refused, or nobody is logged on.
    /// </summary>
    [Serializable]
    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string message) : base(message)
        {
        }

        protected InvalidCredentialsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The login of an upload service is no longer valid at the current date and time.
    /// </summary>
    [Serializable]
    public class ExpiredCredentialsException : Exception
    {
        public ExpiredCredentialsException(string message) : base(message)
        {
        }

        protected ExpiredCredentialsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

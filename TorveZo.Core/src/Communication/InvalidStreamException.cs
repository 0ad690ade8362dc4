/*
 * Thrown by Channel when its input or output stream cannot be used; ClientBase catches it.
 */
using System;

namespace TorveZo.Core.Communication
{
    public class InvalidStreamException : Exception
    {
        public InvalidStreamException()
        { }

        public InvalidStreamException(string message)
            : base(message)
        { }
    }
}

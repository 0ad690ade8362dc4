/*
 * Internal exception type with a parameterless and a message-taking constructor.
 */
using System;

namespace TorveZo.Core.Communication
{
    class InvalidMessageException : Exception
    {
        public InvalidMessageException()
        {}

        public InvalidMessageException(string message)
            : base(message)
        {}
    }
}

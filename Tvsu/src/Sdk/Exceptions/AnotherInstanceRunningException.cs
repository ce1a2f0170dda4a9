using System;

namespace Tvsu.Sdk.Exceptions
{
    /// <summary>
    /// Thrown when another instance of the application is already running.
    /// </summary>
    public class AnotherInstanceRunningException : Exception
    {
        /// <summary>
        /// Gives the constructors that exception types usually have: none, a message, or a message
        /// with an inner exception.
        /// </summary>
        public AnotherInstanceRunningException()
        {
        }

        public AnotherInstanceRunningException(string msg) : base(msg)
        {
        }

        public AnotherInstanceRunningException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }
}

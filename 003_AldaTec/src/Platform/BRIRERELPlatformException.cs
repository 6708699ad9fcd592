using System;
using AldaTec.Common;

namespace AldaTec.Platform
{
    /// <summary>
    /// <para>Represents errors that occur during application execution.</para>
    /// </summary>
    public class BRIRERELPlatformException : BRIRERELException
    {
        /// <summary>
        /// <para>Initializes a new instance of the <see cref="BRIRERELPlatformException"/> class.</para>
        /// </summary>
        public BRIRERELPlatformException()
        {
        }

        /// <summary>
        /// <para>Initializes a new instance of the <see cref="BRIRERELPlatformException"/> class with a specified error message.</para>
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public BRIRERELPlatformException(string message) : base(message)
        {
        }

        /// <summary>
        /// <para>Initializes a new instance of the <see cref="BRIRERELPlatformException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.</para>
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The inner exception.</param>
        public BRIRERELPlatformException(string message, Exception inner) : base(message, inner)
        { }
    }
}

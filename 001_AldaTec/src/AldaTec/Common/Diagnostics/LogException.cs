using System;
using System.Resources;
using System.Web;
using AldaTec.Licensing;
using AldaTec.Collections;
using AldaTec.Collections.Generic;

namespace AldaTec.Diagnostics
{
    /// <summary>
    /// Indicates a log-related exception.
    /// </summary>
    public class LogException : System.ApplicationException
    {
        /// <summary>
        /// Initializes an exception.
        /// </summary>
        public LogException()
        {
        }

        /// <summary>
        /// Initializes an exception.
        /// </summary>
        /// <param name="message">The exception's message.</param>
        public LogException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes an exception.
        /// </summary>
        /// <param name="message">The exception's message.</param>
        /// <param name="innerException">The inner exception that caused this exception.</param>
        public LogException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

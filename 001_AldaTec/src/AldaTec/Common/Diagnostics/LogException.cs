using System;
using System.Resources;
using System.Web;
using AldaTec.Common.Licensing;
using AldaTec.Common.Collections;
using AldaTec.Common.Collections.Generic;
using AldaTec.Common.Collections.Specialized;

namespace AldaTec.Common.Diagnostics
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

using System;

namespace AldaTec.Common
{
    /// <summary>
    /// Root SharePoint product exception type.
    /// </summary>
    public class BRIRERELException : ApplicationException
    {
        /// <summary>
        /// Instantiates an empty exception.
        /// </summary>
        public BRIRERELException() : base()
        {
        }

        /// <summary>
        /// Instantiates an exception with the specified message.
        /// </summary>
        /// <param name="message">Exception message</param>
        public BRIRERELException( string message ) : base( message )
        {
        }

        /// <summary>
        /// Instantiates a container for an inner exception with the specified message.
        /// The inner exception can be accessed using the InnerException property.
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="inner">Wrapped exception</param>
        public BRIRERELException( string message, Exception inner )
            : base( message, inner )
        {
        }
    }
}

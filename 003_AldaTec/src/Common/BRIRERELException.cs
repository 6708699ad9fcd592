namespace AldaTec.Common
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Represents application exception in the object model of the solutions.
    /// </summary>
    public class BRIRERELException : ApplicationException
    {
        /// <summary>
        /// Constructor given no parameters.
        /// </summary>
        public BRIRERELException()
        {
        }

        /// <summary>
        /// Constructor that takes an internal message.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public BRIRERELException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor that takes an internal message and a reference to the inner 
        /// exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="inner">Inner (a.k.a root) exception.</param>
        public BRIRERELException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}

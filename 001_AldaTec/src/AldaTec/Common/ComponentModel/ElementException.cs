using System;

namespace AldaTec.ComponentModel
{
    /// <summary>
    /// Thrown if an error occurs within an element.
    /// </summary>
    public class ElementException : System.ApplicationException
    {
        /// <summary>
        /// Initializes an exception for an element.
        /// </summary>
        /// <param name="element">The offending element.</param>
        public ElementException(IElement element)
        {
            // The base constructors accept null, so Element may return null.
            this.element = element;
        }

        /// <summary>
        /// Initializes an exception for an element.
        /// </summary>
        /// <param name="element">The offending element.</param>
        /// <param name="message">The exception's message.</param>
        public ElementException(IElement element, string message)
            : base(message)
        {
            this.element = element;
        }

        /// <summary>
        /// Initializes an exception for an element.
        /// </summary>
        /// <param name="element">The offending element.</param>
        /// <param name="message">The exception's message.</param>
        /// <param name="inner">An inner exception of potentially deeper origin.</param>
        public ElementException(IElement element, string message, Exception inner)
            : base(message, inner)
        {
            this.element = element;
        }

        /// <summary>
        /// Returns the element in question.
        /// </summary>
        public IElement Element
        {
            get
            {
                return element;
            }
        }

        /// <summary>
        /// The element is fixed at construction and is never replaced afterwards.
        /// </summary>
        readonly IElement element;
    }
}

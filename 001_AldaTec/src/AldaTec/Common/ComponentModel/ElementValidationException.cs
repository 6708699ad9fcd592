using System;

namespace AldaTec.ComponentModel
{
    /// <summary>
    /// Thrown if an element fails validation.
    /// </summary>
    public class ElementValidationException : ElementException
    {
        /// <summary>
        /// Initializes an exception for an element.
        /// </summary>
        /// <param name="element">The offending element.</param>
        public ElementValidationException(IElement element)
            : base(element, FormatMessage(element))
        {
        }

        /// <summary>
        /// Initializes an exception for an element.
        /// </summary>
        /// <param name="element">The offending element.</param>
        /// <param name="message">The exception's message.</param>
        public ElementValidationException(IElement element, string message)
            : base(element, message)
        {
        }

        /// <summary>
        /// This is called before the base constructor, so the one-argument constructor needs a
        /// non-null element. The two-argument constructor accepts null.
        /// </summary>
        static string FormatMessage(IElement element)
        {
            string message = "An element of type '{0}' failed validation.";
            return String.Format(message, element.GetType().FullName);
        }
    }
}

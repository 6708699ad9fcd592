using System;

namespace AldaTec.ComponentModel
{
    /// <summary>
    /// Thrown if an attempt has been made to modify an element that has been frozen already.
    /// </summary>
    public class FrozenElementException : ElementException
    {
        /// <summary>
        /// Initializes an exception for an element.
        /// </summary>
        /// <param name="element">The offending element.</param>
        public FrozenElementException(IElement element)
            : base(element, FormatMessage(element))
        {
        }

        /// <summary>
        /// This runs before the base constructor, so a null element throws NullReferenceException
        /// here instead of yielding this exception.
        /// </summary>
        static string FormatMessage(IElement element)
        {
            string message = "The object '{0}' is immutable and cannot be modified.";
            return String.Format(message, element.GetType().FullName);
        }
    }
}

using System;

using Microsoft.SharePoint;

namespace AldaTec.ComponentModel {
    /// <summary>
    /// Represents errors that occur during the execution of an element.
    /// </summary>
    public class ElementException : ApplicationException {
        /// <summary>
        /// Holds the element passed to whichever constructor ran; it may be null, since every
        /// constructor accepts an element without checking it.
        /// </summary>
        private readonly IElement failedElement;
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementException" /> class for the specified <paramref name="element" />.
        /// </summary>
        /// <param name="element">The element that failed to execute, if any.</param>
        public ElementException( IElement element ) {
            // No message or inner exception is passed on, so the base class supplies its default
            // message and InnerException stays null.
            failedElement = element;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementException" /> class for the specified <paramref name="element" /> with a specified error <paramref name="message" />.
        /// </summary>
        /// <param name="element">The element that failed to execute, if any.</param>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public ElementException( IElement element, string message ) : base( message ) {
            failedElement = element;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ElementException" /> class for the specified <paramref name="element" /> with a specified error <paramref name="message" /> and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="element">The element that failed to execute, if any.</param>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public ElementException( IElement element, string message, Exception inner ) : base( message, inner ) {
            // The inner exception keeps the original failure and its stack trace, while this field
            // records which element was running when it happened.
            failedElement = element;
        }
        /// <summary>
        /// Gets the element that failed to execute, if any.
        /// </summary>
        /// <value>
        /// The element that failed to execute, if any.
        /// </value>
        public IElement Element {
            // Returns exactly what the constructor received, so callers must allow for null when
            // no element was given.
            get { return failedElement; }
        }
    }
}

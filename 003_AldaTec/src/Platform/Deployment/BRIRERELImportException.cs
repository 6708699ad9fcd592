#region Import namespaces

using System;
using AldaTec.Platform.Deployment.Model;

#endregion

namespace AldaTec.Platform.Deployment
{
    /// <summary>
    ///   BRIRERELImportException exception.
    /// </summary>
    public class BRIRERELImportException : BRIRERELDeploymentException
    {
        /// <summary>
        ///   Creates an exception with the specified message.
        /// </summary>
        /// <param name="message">Exception message text</param>
        public BRIRERELImportException(string message) : base(message)
        {
        }

        /// <summary>
        ///   Creates an exception with the specified message and details about the failed deployment element.
        /// </summary>
        /// <param name="element">Deployment element information</param>
        /// <param name="message">Exception message text</param>
        public BRIRERELImportException(BRIRERELDeploymentElement element, string message) : base(element, message)
        {
        }

        /// <summary>
        ///   Creates an exception with a detailed message, information about the failed deployment element and the
        ///   inner exception that caused the failure.
        /// </summary>
        /// <param name="element">Deployment element information</param>
        /// <param name="message">Exception message text</param>
        /// <param name="inner">Inner exception that caused the failure</param>
        public BRIRERELImportException(BRIRERELDeploymentElement element, string message, Exception inner)
            : base(element, message, inner)
        {
        }
    }
}

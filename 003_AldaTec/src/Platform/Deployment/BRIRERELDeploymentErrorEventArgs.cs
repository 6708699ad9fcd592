using System;
using AldaTec.Platform.Deployment.Model;

namespace AldaTec.Platform.Deployment
{
    /// <summary>
    /// Provides data for the BRIRERELDeployment.OnError event.
    /// </summary>
    public class BRIRERELDeploymentErrorEventArgs : EventArgs
    {
        readonly BRIRERELDeploymentErrorType _type;
        /// <summary>
        /// The element being processed when the error occurred, exposed read-only so handlers see
        /// the same reference the deployment used.
        /// </summary>
        readonly BRIRERELDeploymentElement _element;
        readonly string _message;
        /// <summary>
        /// Suggested corrective action, kept apart from the message so handlers can show each on
        /// its own.
        /// </summary>
        readonly string _recommendation;

        /// <summary>
        /// Internal, so only this assembly raises these arguments; the values are stored without
        /// checks, so any of them may be null.
        /// </summary>
        internal BRIRERELDeploymentErrorEventArgs(BRIRERELDeploymentErrorType type, BRIRERELDeploymentElement element, string message, string recommendation)
        {
            _type = type;
            _element = element;
            _message = message;
            _recommendation = recommendation;
        }

        #region Public Properties
        /// <summary>
        /// Gets a reference to the BRIRERELDeploymentElement object being processed when the error occurred.
        /// </summary>
        public BRIRERELDeploymentElement Element
        {
            get
            {
                return _element;
            }
        }

        /// <summary>
        /// Gets the BRIRERELDeploymentErrorType value representing the type of error being handled.
        /// </summary>
        public BRIRERELDeploymentErrorType Type
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
        }

        /// <summary>
        /// Gets the recommended actions to correct the error.
        /// </summary>
        public string Recommendation
        {
            get
            {
                return _recommendation;
            }
        }
        #endregion
    }
}

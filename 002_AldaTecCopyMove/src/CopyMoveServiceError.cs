namespace AldaTec.CopyMove
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Configuration;
    using System.ServiceModel.Description;
    using System.ServiceModel.Web;
    using System.Xml.Serialization;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using AldaTec.Diagnostics;
    using AldaTec.Licensing;

    /// <summary>
    /// Custom error information for Web service exceptions.
    /// </summary>
    [DataContract]
    public class CopyMoveServiceError
    {

        // Instance variables to store the message and stack trace.
        string message;
        string trace;

        /// <summary>
        /// Create a new instance of the CopyMoveServiceError class.
        /// </summary>
        /// <seealso cref="T:AldaTec.CopyMove.CopyMoveServiceError"/>
        /// <param name="message">Error message.</param>
        public CopyMoveServiceError(string message)
        {
            // Built from a message only, so Trace stays null.
            this.Message = message;
        }

        /// <summary>
        /// Create a new instance of the CopyMoveServiceError class.
        /// </summary>
        /// <seealso cref="T:AldaTec.CopyMove.CopyMoveServiceError"/>
        /// <param name="ex">Exception object from which to obtain information</param>
        public CopyMoveServiceError(Exception ex)
        {
            this.Message = ex.Message;
            // StackTrace is null for an exception that was never thrown.
            this.Trace = ex.StackTrace;
        }

        // Define the Message property.
        /// <summary>
        /// Get or set the reason for the exception.
        /// </summary>
        [DataMember]
        public string Message
        {
            get
            {
                return this.message;
            }

            set
            {
                this.message = value;
            }
        }

        /// <summary>
        /// Get or set the stack trace of the exception.
        /// </summary>
        [DataMember]
        public string Trace
        {
            get
            {
                return this.trace;
            }

            set
            {
                this.trace = value;
            }
        }
    }
}

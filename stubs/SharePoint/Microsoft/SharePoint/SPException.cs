// Stand-in for SharePoint Server 2013: the error raised by the object model.
using System;

namespace Microsoft.SharePoint
{
    /// <summary>An error raised by the SharePoint object model.</summary>
    public class SPException : Exception
    {
        public SPException() { }
        public SPException(string message) : base(message) { }
        public SPException(string message, Exception innerException) : base(message, innerException) { }
        public SPException(string message, int errorCode) : base(message) { this.ErrorCode = errorCode; }

        /// <summary>SharePoint's error code (an HRESULT); 0 when none was given.</summary>
        public int ErrorCode { get; private set; }
    }
}

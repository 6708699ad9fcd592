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
    }
}

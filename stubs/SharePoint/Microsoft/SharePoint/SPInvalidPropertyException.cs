// Stand-in for SharePoint Server 2013: the error raised when a property value is not valid.
using System;

namespace Microsoft.SharePoint
{
    public class SPInvalidPropertyException : SPException
    {
        public SPInvalidPropertyException() { }
        public SPInvalidPropertyException(string message) : base(message) { }
        public SPInvalidPropertyException(string message, Exception innerException) : base(message, innerException) { }
    }
}

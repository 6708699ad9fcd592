// Stand-in for SharePoint Server 2013: the error of a Web Part page operation.
using System;

namespace Microsoft.SharePoint.WebPartPages
{
    [Serializable]
    public class WebPartPageUserException : Exception
    {
        public WebPartPageUserException()
        {
        }

        public WebPartPageUserException(string message)
            : base(message)
        {
        }

        public WebPartPageUserException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

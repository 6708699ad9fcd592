// Stand-in for SharePoint Server 2013: the error of a query that exceeds the list view threshold.
using System;

namespace Microsoft.SharePoint
{
    public class SPQueryThrottledException : SPException
    {
        public SPQueryThrottledException() { }
        public SPQueryThrottledException(string message) : base(message) { }
        public SPQueryThrottledException(string message, Exception innerException) : base(message, innerException) { }
    }
}

// Stand-in for SharePoint Server 2013: the error raised when a file must be checked out first.
using System;

namespace Microsoft.SharePoint
{
    public class SPFileCheckOutException : SPException
    {
        public SPFileCheckOutException(string message) : base(message) { }
    }
}

// Stand-in for SharePoint Server 2013: the object was updated by another user since it was last fetched.
using System;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>The object was updated by another user since it was last fetched.</summary>
    public class SPUpdatedConcurrencyException : SPException
    {
        public SPUpdatedConcurrencyException() : base("The object was updated by another user since it was last fetched.") { }
        public SPUpdatedConcurrencyException(string message) : base(message) { }
        public SPUpdatedConcurrencyException(string message, Exception innerException) : base(message, innerException) { }
    }
}

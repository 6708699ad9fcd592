// Stand-in for SharePoint Server 2013: the object was deleted by another user since it was last fetched.
using System;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>The object was deleted by another user since it was last fetched.</summary>
    public class SPDeletedConcurrencyException : SPException
    {
        public SPDeletedConcurrencyException() : base("The object was deleted by another user since it was last fetched.") { }
        public SPDeletedConcurrencyException(string message) : base(message) { }
        public SPDeletedConcurrencyException(string message, Exception innerException) : base(message, innerException) { }
    }
}

// Stand-in for SharePoint Server 2013: an object of the same type and name already exists under this parent.
using System;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>An object of the same type and name already exists under this parent.</summary>
    public class SPDuplicateObjectException : SPException
    {
        public SPDuplicateObjectException() : base("An object of the same type and name already exists under this parent.") { }
        public SPDuplicateObjectException(string message) : base(message) { }
        public SPDuplicateObjectException(string message, Exception innerException) : base(message, innerException) { }
    }
}

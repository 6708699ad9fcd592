// Stand-in for SharePoint Server 2013: the web applications of a web service.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebApplicationCollection : SPPersistedObjectCollection<SPWebApplication>
    {
        internal SPWebApplicationCollection(IEnumerable<SPWebApplication> items)
            : base(items)
        {
        }
    }
}

// Stand-in for SharePoint Server 2013: the servers of the farm.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPServerCollection : SPPersistedObjectCollection<SPServer>
    {
        internal SPServerCollection(IEnumerable<SPServer> items)
            : base(items)
        {
        }
    }
}

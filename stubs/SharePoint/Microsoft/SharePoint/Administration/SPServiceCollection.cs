// Stand-in for SharePoint Server 2013: the services of the farm.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPServiceCollection : SPPersistedObjectCollection<SPService>
    {
        internal SPServiceCollection(IEnumerable<SPService> items)
            : base(items)
        {
        }
    }
}

// Stand-in for SharePoint Server 2013: the content databases of a web application.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPContentDatabaseCollection : SPPersistedObjectCollection<SPContentDatabase>
    {
        internal SPContentDatabaseCollection(IEnumerable<SPContentDatabase> items)
            : base(items)
        {
        }
    }
}

// Stand-in for SharePoint Server 2013: the job definitions under a service or web application.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPJobDefinitionCollection : SPPersistedObjectCollection<SPJobDefinition>
    {
        internal SPJobDefinitionCollection(IEnumerable<SPJobDefinition> items)
            : base(items)
        {
        }
    }
}

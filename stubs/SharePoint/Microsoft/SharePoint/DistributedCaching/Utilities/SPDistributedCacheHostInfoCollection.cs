// Stand-in for SharePoint Server 2013: the hosts of a Distributed Cache cluster.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.SharePoint.DistributedCaching.Utilities
{
    public sealed class SPDistributedCacheHostInfoCollection : ReadOnlyCollection<SPDistributedCacheHostInfo>
    {
        internal SPDistributedCacheHostInfoCollection(IEnumerable<SPDistributedCacheHostInfo> hosts)
            : base(hosts.ToList())
        {
        }
    }
}

// Stand-in for SharePoint Server 2013: a session on the managed metadata service of a site collection.
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Taxonomy
{
    /// <summary>The term stores a site collection can use (the farm's stored term stores).</summary>
    public sealed class TaxonomySession
    {
        private readonly SPSite site;

        public TaxonomySession(SPSite site)
        {
            this.site = site;
        }

        public TermStoreCollection TermStores
        {
            get
            {
                FarmData farm = FarmStore.Current;
                return new TermStoreCollection(farm == null || farm.TermStores == null ? new TermStore[0] : farm.TermStores.Select(s => new TermStore(s)).ToArray());
            }
        }
    }
}

// Stand-in for SharePoint Server 2013: a session on the managed metadata service (the term stores of the farm).
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Taxonomy
{
    public sealed class TaxonomySession
    {
        private readonly SPSite site;

        public TaxonomySession(SPSite site)
        {
            this.site = site;
        }

        public TaxonomySession(SPSite site, bool updateCache)
            : this(site)
        {
        }

        /// <summary>The term stores of the farm (none unless a managed metadata service holds some).</summary>
        public TermStoreCollection TermStores
        {
            get
            {
                List<TermStoreData> stores = FarmStore.Data.TermStores ?? new List<TermStoreData>();
                return new TermStoreCollection(stores.Select(s => new TermStore(s)).ToList());
            }
        }
    }
}

// Stand-in for SharePoint Server 2013: a group of term sets in a term store.
using System;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Taxonomy
{
    public sealed class Group
    {
        private readonly TaxonomyGroupData data;

        internal Group(TaxonomyGroupData data)
        {
            this.data = data;
        }

        public Guid Id
        {
            get { return this.data.Id; }
        }

        public string Name
        {
            get { return this.data.Name; }
        }

        public TermSet[] TermSets
        {
            get { return this.data.TermSets.Select(s => new TermSet(s)).ToArray(); }
        }
    }
}

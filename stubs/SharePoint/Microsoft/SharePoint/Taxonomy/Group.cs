// Stand-in for SharePoint Server 2013: a group of term sets in a term store.
using System;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Taxonomy
{
    public sealed class Group
    {
        private readonly TermGroupData data;

        internal Group(TermStore store, TermGroupData data)
        {
            this.TermStore = store;
            this.data = data;
        }

        public TermStore TermStore { get; private set; }

        public Guid Id
        {
            get { return this.data.Id; }
        }

        public string Name
        {
            get { return this.data.Name; }
        }
    }
}

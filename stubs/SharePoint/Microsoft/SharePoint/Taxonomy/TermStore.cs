// Stand-in for SharePoint Server 2013: a term store of the managed metadata service.
using System;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Taxonomy
{
    public sealed class TermStore
    {
        private readonly TermStoreData data;

        internal TermStore(TermStoreData data)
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

        public GroupCollection Groups
        {
            get { return new GroupCollection(this.data.Groups.Select(g => new Group(g)).ToArray()); }
        }

        /// <summary>The term set with the id in any group of the store, or null.</summary>
        public TermSet GetTermSet(Guid termSetId)
        {
            TermSetData set = this.data.Groups.SelectMany(g => g.TermSets).FirstOrDefault(s => s.Id == termSetId);
            return set == null ? null : new TermSet(set);
        }
    }
}

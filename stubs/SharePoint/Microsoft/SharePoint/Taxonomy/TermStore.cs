// Stand-in for SharePoint Server 2013: a term store of the managed metadata service.
using System;
using System.Collections.ObjectModel;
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

        public ReadOnlyCollection<Group> Groups
        {
            get { return new ReadOnlyCollection<Group>(this.data.Groups.Select(g => new Group(this, g)).ToList()); }
        }

        /// <summary>The term set with the id in any group of the store; null when there is none.</summary>
        public TermSet GetTermSet(Guid termSetId)
        {
            foreach (TermGroupData group in this.data.Groups)
            {
                TermSetData set = group.TermSets.FirstOrDefault(s => s.Id == termSetId);
                if (set != null)
                {
                    return new TermSet(new Group(this, group), set);
                }
            }

            return null;
        }
    }
}

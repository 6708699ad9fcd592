// Stand-in for SharePoint Server 2013: the groups of a term store.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Taxonomy
{
    public sealed class GroupCollection : IEnumerable<Group>
    {
        private readonly Group[] groups;

        internal GroupCollection(Group[] groups)
        {
            this.groups = groups;
        }

        public int Count
        {
            get { return this.groups.Length; }
        }

        public IEnumerator<Group> GetEnumerator()
        {
            return ((IEnumerable<Group>)this.groups).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.groups.GetEnumerator();
        }
    }
}

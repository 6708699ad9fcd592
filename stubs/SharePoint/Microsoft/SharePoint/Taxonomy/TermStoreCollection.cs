// Stand-in for SharePoint Server 2013: the term stores of a taxonomy session.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Taxonomy
{
    public sealed class TermStoreCollection : IEnumerable<TermStore>
    {
        private readonly TermStore[] stores;

        internal TermStoreCollection(TermStore[] stores)
        {
            this.stores = stores;
        }

        public int Count
        {
            get { return this.stores.Length; }
        }

        public TermStore this[int index]
        {
            get { return this.stores[index]; }
        }

        public IEnumerator<TermStore> GetEnumerator()
        {
            return ((IEnumerable<TermStore>)this.stores).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.stores.GetEnumerator();
        }
    }
}

// Stand-in for SharePoint Server 2013: the term stores of a taxonomy session.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.SharePoint.Taxonomy
{
    public sealed class TermStoreCollection : ReadOnlyCollection<TermStore>
    {
        internal TermStoreCollection(IList<TermStore> stores)
            : base(stores)
        {
        }

        public TermStore this[Guid id]
        {
            get { return this.FirstOrDefault(s => s.Id == id); }
        }

        public TermStore this[string name]
        {
            get { return this.FirstOrDefault(s => s.Name == name); }
        }
    }
}

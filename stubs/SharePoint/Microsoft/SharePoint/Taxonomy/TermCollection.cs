// Stand-in for SharePoint Server 2013: terms found in a term set.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Taxonomy
{
    public sealed class TermCollection : IEnumerable<Term>
    {
        private readonly Term[] terms;

        internal TermCollection(Term[] terms)
        {
            this.terms = terms;
        }

        public int Count
        {
            get { return this.terms.Length; }
        }

        public Term this[int index]
        {
            get { return this.terms[index]; }
        }

        public IEnumerator<Term> GetEnumerator()
        {
            return ((IEnumerable<Term>)this.terms).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.terms.GetEnumerator();
        }
    }
}

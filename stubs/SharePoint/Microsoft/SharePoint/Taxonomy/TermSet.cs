// Stand-in for SharePoint Server 2013: a term set.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Taxonomy
{
    public sealed class TermSet
    {
        private readonly TermSetData data;

        internal TermSet(TermSetData data)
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

        /// <summary>The term with the id anywhere in the set, or null.</summary>
        public Term GetTerm(Guid termId)
        {
            TermData term = All(this.data.Terms).FirstOrDefault(t => t.Id == termId);
            return term == null ? null : new Term(term);
        }

        /// <summary>The terms with a label equal (ignoring case) to the text; with trimUnavailable, all of them.</summary>
        public TermCollection GetTerms(string termLabel, bool trimUnavailable)
        {
            return new TermCollection(All(this.data.Terms)
                .Where(t => string.Equals(t.Name, termLabel, StringComparison.OrdinalIgnoreCase) || t.Labels.Any(l => string.Equals(l.Value, termLabel, StringComparison.OrdinalIgnoreCase)))
                .Select(t => new Term(t)).ToArray());
        }

        private static IEnumerable<TermData> All(List<TermData> terms)
        {
            foreach (TermData term in terms)
            {
                yield return term;
                foreach (TermData child in All(term.Terms))
                {
                    yield return child;
                }
            }
        }
    }
}

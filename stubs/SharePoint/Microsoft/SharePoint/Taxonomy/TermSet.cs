// Stand-in for SharePoint Server 2013: a term set with its terms.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Taxonomy
{
    public sealed class TermSet
    {
        private readonly TermSetData data;

        internal TermSet(Group group, TermSetData data)
        {
            this.Group = group;
            this.data = data;
        }

        public Group Group { get; private set; }

        public Guid Id
        {
            get { return this.data.Id; }
        }

        public string Name
        {
            get { return this.data.Name; }
        }

        /// <summary>The term with the id; null when the set has none.</summary>
        public Term GetTerm(Guid termId)
        {
            TermData term = this.data.Terms.FirstOrDefault(t => t.Id == termId);
            return term == null ? null : new Term(this, term);
        }

        /// <summary>The terms with a label equal to the text (any label, or default labels only).</summary>
        public ReadOnlyCollection<Term> GetTerms(string termLabel, bool trimUnavailable)
        {
            return new ReadOnlyCollection<Term>(this.data.Terms
                .Where(t => string.Equals(t.Name, termLabel, StringComparison.OrdinalIgnoreCase) || t.Labels.Any(l => string.Equals(l.Value, termLabel, StringComparison.OrdinalIgnoreCase)))
                .Select(t => new Term(this, t)).ToList());
        }
    }
}

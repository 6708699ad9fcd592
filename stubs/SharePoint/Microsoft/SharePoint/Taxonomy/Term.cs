// Stand-in for SharePoint Server 2013: a term of a term set.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Taxonomy
{
    public sealed class Term
    {
        private readonly TermData data;

        internal Term(TermSet termSet, TermData data)
        {
            this.TermSet = termSet;
            this.data = data;
        }

        public TermSet TermSet { get; private set; }

        public Guid Id
        {
            get { return this.data.Id; }
        }

        public string Name
        {
            get { return this.data.Name; }
        }

        public ReadOnlyCollection<Label> Labels
        {
            get { return new ReadOnlyCollection<Label>(this.data.Labels.Select(l => new Label(this, l)).ToList()); }
        }
    }
}

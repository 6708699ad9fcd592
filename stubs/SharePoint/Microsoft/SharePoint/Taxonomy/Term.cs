// Stand-in for SharePoint Server 2013: a term of a term set.
using System;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Taxonomy
{
    public sealed class Term
    {
        private readonly TermData data;

        internal Term(TermData data)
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

        public LabelCollection Labels
        {
            get { return new LabelCollection(this.data.Labels.Select(l => new Label(l)).ToArray()); }
        }
    }
}

// Stand-in for SharePoint Server 2013: a label of a term in one language.
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Taxonomy
{
    public sealed class Label
    {
        private readonly LabelData data;

        internal Label(Term term, LabelData data)
        {
            this.Term = term;
            this.data = data;
        }

        public Term Term { get; private set; }

        public int Language
        {
            get { return this.data.Language; }
        }

        public string Value
        {
            get { return this.data.Value; }
        }
    }
}

// Stand-in for SharePoint Server 2013: a label of a term in one language.
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Taxonomy
{
    public sealed class Label
    {
        private readonly TermLabelData data;

        internal Label(TermLabelData data)
        {
            this.data = data;
        }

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

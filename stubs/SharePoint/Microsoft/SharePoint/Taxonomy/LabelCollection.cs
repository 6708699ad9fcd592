// Stand-in for SharePoint Server 2013: the labels of a term.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Taxonomy
{
    public sealed class LabelCollection : IEnumerable<Label>
    {
        private readonly Label[] labels;

        internal LabelCollection(Label[] labels)
        {
            this.labels = labels;
        }

        public int Count
        {
            get { return this.labels.Length; }
        }

        public IEnumerator<Label> GetEnumerator()
        {
            return ((IEnumerable<Label>)this.labels).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.labels.GetEnumerator();
        }
    }
}

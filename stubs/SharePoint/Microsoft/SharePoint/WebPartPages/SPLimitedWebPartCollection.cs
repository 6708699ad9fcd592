// Stand-in for SharePoint Server 2013: the Web Parts of a page as the limited manager sees them.
using System.Collections;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    public sealed class SPLimitedWebPartCollection : IEnumerable
    {
        private readonly List<WebPart> parts;

        internal SPLimitedWebPartCollection(List<WebPart> parts)
        {
            this.parts = parts;
        }

        public int Count
        {
            get { return this.parts.Count; }
        }

        public WebPart this[int index]
        {
            get { return this.parts[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return this.parts.ToArray().GetEnumerator();
        }
    }
}

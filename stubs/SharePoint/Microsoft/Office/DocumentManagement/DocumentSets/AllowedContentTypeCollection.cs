// Stand-in for SharePoint Server 2013: the content types allowed in the sets of a document set content type.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;

namespace Microsoft.Office.DocumentManagement.DocumentSets
{
    public class AllowedContentTypeCollection : IEnumerable<SPContentTypeId>
    {
        private readonly SPContentType contentType;

        internal AllowedContentTypeCollection(SPContentType contentType)
        {
            this.contentType = contentType;
        }

        public int Count
        {
            get { return this.contentType.Data.AllowedContentTypes.Count; }
        }

        public void Add(SPContentTypeId id)
        {
            if (!this.contentType.Data.AllowedContentTypes.Contains(id.ToString()))
            {
                this.contentType.Data.AllowedContentTypes.Add(id.ToString());
            }
        }

        public IEnumerator<SPContentTypeId> GetEnumerator()
        {
            return this.contentType.Data.AllowedContentTypes.Select(id => new SPContentTypeId(id)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}

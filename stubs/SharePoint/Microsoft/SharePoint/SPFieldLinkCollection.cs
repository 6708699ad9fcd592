// Stand-in for SharePoint Server 2013: the field links of a content type (written by the content type's Update).
using System;
using System.Collections;
using System.Linq;

namespace Microsoft.SharePoint
{
    public sealed class SPFieldLinkCollection : IEnumerable
    {
        private readonly SPContentType contentType;

        internal SPFieldLinkCollection(SPContentType contentType)
        {
            this.contentType = contentType;
        }

        public int Count
        {
            get { return this.contentType.Data.FieldLinks.Count; }
        }

        public SPFieldLink this[int index]
        {
            get { return new SPFieldLink(this.contentType.Data.FieldLinks[index]); }
        }

        public SPFieldLink this[Guid id]
        {
            get
            {
                var link = this.contentType.Data.FieldLinks.Find(l => l.Id == id);
                return link == null ? null : new SPFieldLink(link);
            }
        }

        public SPFieldLink this[string name]
        {
            get
            {
                var link = this.contentType.Data.FieldLinks.Find(l => l.Name == name);
                return link == null ? null : new SPFieldLink(link);
            }
        }

        public void Add(SPFieldLink fieldLink)
        {
            if (!this.contentType.Data.FieldLinks.Any(l => l.Id == fieldLink.Id))
            {
                this.contentType.Data.FieldLinks.Add(fieldLink.Data);
            }
        }

        public void Delete(Guid id)
        {
            this.contentType.Data.FieldLinks.RemoveAll(l => l.Id == id);
        }

        public void Delete(string fieldName)
        {
            this.contentType.Data.FieldLinks.RemoveAll(l => l.Name == fieldName);
        }

        public IEnumerator GetEnumerator()
        {
            return this.contentType.Data.FieldLinks.Select(l => new SPFieldLink(l)).ToList().GetEnumerator();
        }
    }
}

// Stand-in for SharePoint Server 2013: the content types of a web or list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPContentTypeCollection : IEnumerable
    {
        private readonly SPWeb web;
        private readonly SPList list;
        private readonly bool available;

        internal SPContentTypeCollection(SPWeb web, SPList list, bool available = false)
        {
            this.web = web;
            this.list = list;
            this.available = available;
        }

        internal SPWeb Web
        {
            get { return this.web; }
        }

        internal SPList List
        {
            get { return this.list; }
        }

        internal List<ContentTypeData> Stored
        {
            get
            {
                if (this.list != null)
                {
                    return this.list.Data.ContentTypes;
                }

                if (!this.available)
                {
                    return this.web.Data.ContentTypes;
                }

                // The available content types are gathered into a new list on each read, so Add
                // and Delete on AvailableContentTypes change nothing stored; in SharePoint that
                // collection is read-only and a change throws.
                List<ContentTypeData> all = new List<ContentTypeData>();
                for (WebData w = this.web.Data; w != null; w = w.ParentWebId == Guid.Empty ? null : this.web.Site.Data.FindWeb(w.ParentWebId))
                {
                    all.AddRange(w.ContentTypes.Where(c => !all.Any(a => a.Id == c.Id)));
                }

                return all;
            }
        }

        public int Count
        {
            get { return this.Stored.Count; }
        }

        public SPContentType this[int index]
        {
            get { return new SPContentType(this, this.Stored[index]); }
        }

        /// <summary>The content type with the id; null when there is none.</summary>
        public SPContentType this[SPContentTypeId id]
        {
            get
            {
                ContentTypeData data = this.Stored.Find(c => new SPContentTypeId(c.Id) == id);
                return data == null ? null : new SPContentType(this, data);
            }
        }

        /// <summary>The content type with the name; null when there is none.</summary>
        public SPContentType this[string name]
        {
            get
            {
                ContentTypeData data = this.Stored.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                return data == null ? null : new SPContentType(this, data);
            }
        }

        /// <summary>The content type with the id, or the nearest one it derives from.</summary>
        public SPContentTypeId BestMatch(SPContentTypeId contentTypeId)
        {
            ContentTypeData best = this.Stored.Where(c => contentTypeId.IsChildOf(new SPContentTypeId(c.Id)) || new SPContentTypeId(c.Id).IsChildOf(contentTypeId))
                .OrderByDescending(c => contentTypeId.IsChildOf(new SPContentTypeId(c.Id)) ? c.Id.Length : 0).FirstOrDefault();
            return best == null ? SPContentTypeId.Empty : new SPContentTypeId(best.Id);
        }

        /// <summary>
        /// Stores the content type. Added to a list, a web's content type becomes a list content type
        /// (its id a child of the web's); its fields are added to the list when missing.
        /// </summary>
        public SPContentType Add(SPContentType contentType)
        {
            ContentTypeData data = contentType.Data.Clone();
            FarmStore.Write(f =>
            {
                if (this.list != null)
                {
                    if (contentType.ParentList == null)
                    {
                        data.Id = data.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant();
                    }

                    foreach (FieldLinkData link in data.FieldLinks.Where(l => !this.list.Data.Fields.Any(d => d.Id == l.Id)).ToList())
                    {
                        FieldData siteField = this.web.AvailableFields.Stored.Find(d => d.Id == link.Id);
                        if (siteField != null)
                        {
                            this.list.Data.Fields.Add(siteField.Clone());
                        }
                    }
                }

                if (this.Stored.Any(c => c.Id == data.Id || string.Equals(c.Name, data.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new SPException("A duplicate content type \"" + data.Name + "\" was found.");
                }

                this.Stored.Add(data);
            });
            if (this.list == null || contentType.ParentList == this.list)
            {
                contentType.Attach(data.Id);
            }

            return new SPContentType(this, data);
        }

        public void Delete(SPContentTypeId id)
        {
            FarmStore.Write(f =>
            {
                string key = id.ToString();
                // Only a list's items are checked for use; deleting a web content type that lists
                // still use succeeds here, where SharePoint throws that the content type is in
                // use.
                if (this.list != null && this.list.Data.Items.Any(i => string.Equals(i.ContentTypeId, key, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new SPException("The content type is in use.");
                }

                this.Stored.RemoveAll(c => string.Equals(c.Id, key, StringComparison.OrdinalIgnoreCase));
            });
        }

        public IEnumerator GetEnumerator()
        {
            return this.Stored.Select(c => new SPContentType(this, c)).ToList().GetEnumerator();
        }
    }
}

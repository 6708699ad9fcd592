// Stand-in for SharePoint Server 2013: the recycle bin of a site collection (or the entries deleted in one web).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public sealed class SPRecycleBinItemCollection : IEnumerable
    {
        private readonly SPSite site;
        private readonly SPWeb web;

        internal SPRecycleBinItemCollection(SPSite site, SPWeb web)
        {
            this.site = site;
            this.web = web;
        }

        private List<RecycleBinItemData> Entries
        {
            get { return this.site.Data.RecycleBin.Where(e => this.web == null || e.WebId == this.web.ID).ToList(); }
        }

        public int Count
        {
            get { return this.Entries.Count; }
        }

        public SPRecycleBinItem this[int index]
        {
            get { return new SPRecycleBinItem(this.site, this.Entries[index]); }
        }

        /// <summary>Puts the deleted items, folders, files and lists back where they were.</summary>
        public void Restore(Guid[] ids)
        {
            FarmStore.Write(f =>
            {
                SiteData data = this.site.Data;
                foreach (RecycleBinItemData entry in data.RecycleBin.Where(e => ids.Contains(e.Id)).ToList())
                {
                    WebData webData = data.FindWeb(entry.WebId);
                    if (webData == null)
                    {
                        throw new SPException("The web of the deleted item no longer exists.");
                    }

                    if (entry.List != null)
                    {
                        webData.Lists.Add(entry.List);
                    }
                    else
                    {
                        ListData list = webData.FindList(entry.ListId);
                        if (list == null)
                        {
                            throw new SPException("The list of the deleted item no longer exists.");
                        }

                        if (list.Items.Any(i => Locator.Same(i.Url, entry.Item.Url)))
                        {
                            throw new SPException("A file or folder named \"" + entry.Item.Url + "\" already exists.");
                        }

                        list.Items.Add(entry.Item);
                        list.Items.AddRange(entry.Children);
                    }

                    data.RecycleBin.Remove(entry);
                }
            });
        }

        public void Delete(Guid[] ids)
        {
            FarmStore.Write(f => this.site.Data.RecycleBin.RemoveAll(e => ids.Contains(e.Id)));
        }

        public IEnumerator GetEnumerator()
        {
            return this.Entries.Select(e => new SPRecycleBinItem(this.site, e)).ToList().GetEnumerator();
        }
    }
}

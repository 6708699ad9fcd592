// Stand-in for SharePoint Server 2013: a handle on a folder of a web (in a list or outside lists), found by URL.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFolder
    {
        private readonly SPWeb web;
        private string url;
        private Locator.Found found;
        private int generation;
        private SPListItem item;

        internal SPFolder(SPWeb web, string webRelativeUrl)
        {
            this.web = web;
            this.url = (webRelativeUrl ?? string.Empty).Trim('/');
        }

        internal Locator.Found Found
        {
            get
            {
                if (this.found == null || this.generation != FarmStore.Generation)
                {
                    this.found = Locator.Find(this.web, this.url);
                    this.generation = FarmStore.Generation;
                }

                return this.found != null && this.found.Folder != null ? this.found : null;
            }
        }

        internal FolderData Data
        {
            get
            {
                Locator.Found f = this.Found;
                if (f == null)
                {
                    throw new FileNotFoundException("The folder " + this.ServerRelativeUrl + " does not exist.");
                }

                return f.Folder;
            }
        }

        internal string WebRelativeUrl
        {
            get { return this.url; }
        }

        public bool Exists
        {
            get { return this.Found != null; }
        }

        public SPWeb ParentWeb
        {
            get { return this.web; }
        }

        /// <summary>The folder's URL relative to its web.</summary>
        public string Url
        {
            get { return this.url; }
        }

        public string ServerRelativeUrl
        {
            get { return Urls.Combine(this.web.ServerRelativeUrl, this.url); }
        }

        public string Name
        {
            get { return Urls.Leaf(this.url); }
        }

        public Guid UniqueId
        {
            get { return this.Data.UniqueId; }
        }

        public Guid ParentListId
        {
            get
            {
                Locator.Found f = this.Found;
                return f == null || f.List == null ? Guid.Empty : f.List.Id;
            }
        }

        public SPList DocumentLibrary
        {
            get
            {
                Locator.Found f = this.Found;
                return f == null || f.List == null || f.List.BaseType != (int)SPBaseType.DocumentLibrary ? null : SPList.Create(this.web, f.List);
            }
        }

        public SPListItem Item
        {
            get
            {
                Locator.Found f = this.Found;
                if (f == null || f.Item == null)
                {
                    return null;
                }

                if (this.item == null || this.item.ID != f.Item.Id || this.item.ParentList.ID != f.List.Id)
                {
                    this.item = new SPListItem(SPList.Create(this.web, f.List), f.Item.Id);
                }

                return this.item;
            }
        }

        public SPFolder ParentFolder
        {
            get { return this.url.Length == 0 ? null : new SPFolder(this.web, Urls.Parent(this.url)); }
        }

        public SPFolderCollection SubFolders
        {
            get { return new SPFolderCollection(this); }
        }

        public SPFileCollection Files
        {
            get { return new SPFileCollection(this); }
        }

        public int ItemCount
        {
            get { return Locator.SubFolders(this.web.Data, this.url).Count + Locator.Files(this.web.Data, this.url).Count; }
        }

        public Hashtable Properties
        {
            get { return this.Data.Properties; }
        }

        public string WelcomePage
        {
            get { return this.Data.WelcomePage; }
            set { this.Data.WelcomePage = value ?? string.Empty; }
        }

        public DateTime TimeCreated
        {
            get { return this.Data.Created; }
        }

        public DateTime TimeLastModified
        {
            get { return this.Data.Modified; }
        }

        public IList<SPContentType> ContentTypeOrder
        {
            get
            {
                Locator.Found f = this.Found;
                if (f == null || f.List == null)
                {
                    return new List<SPContentType>();
                }

                SPList list = new SPList(this.web, f.List.Id);
                IEnumerable<string> ids = this.Data.ContentTypeOrder ?? f.List.RootFolder.ContentTypeOrder ?? f.List.ContentTypes.Where(c => !c.Hidden && !c.Id.StartsWith("0x0120", StringComparison.OrdinalIgnoreCase)).Select(c => c.Id);
                return ids.Select(id => list.ContentTypes[new SPContentTypeId(id)]).Where(c => c != null).ToList();
            }
        }

        public IList<SPContentType> UniqueContentTypeOrder
        {
            get { return this.Data.ContentTypeOrder == null ? null : this.ContentTypeOrder; }
            set { this.Data.ContentTypeOrder = value == null ? null : value.Select(c => c.Id.ToString()).ToList(); }
        }

        public SPAudit Audit
        {
            get { return new SPAudit(this.web.Site, this.UniqueId.ToString(), SPAuditItemType.Folder, this.ServerRelativeUrl); }
        }

        public object GetProperty(string key)
        {
            return this.Data.Properties[key];
        }

        public void SetProperty(string key, object value)
        {
            this.Data.Properties[key] = value;
        }

        public void DeleteProperty(string key)
        {
            this.Data.Properties.Remove(key);
        }

        /// <summary>Writes the folder's property bag, welcome page and content type order.</summary>
        public void Update()
        {
            FolderData changed = this.Data;
            FarmStore.Write(f =>
            {
                FolderData stored = this.Data;
                if (!object.ReferenceEquals(stored, changed))
                {
                    stored.Properties = changed.Properties;
                    stored.WelcomePage = changed.WelcomePage;
                    stored.ContentTypeOrder = changed.ContentTypeOrder;
                }

                stored.Modified = DateTime.UtcNow;
            });
        }

        public void Delete()
        {
            this.Remove(false);
        }

        public Guid Recycle()
        {
            return this.Remove(true);
        }

        public void CopyTo(string strNewUrl)
        {
            string target = this.web.WebRelative(strNewUrl);
            FarmStore.Write(f =>
            {
                Locator.Found here = this.Found;
                if (here == null || here.Item == null)
                {
                    throw new SPException("The folder " + this.ServerRelativeUrl + " cannot be copied.");
                }

                ListData list = here.List;
                SPFolder copy = new SPFolder(this.web, Urls.Parent(target)).SubFolders.Add(target);
                foreach (ItemData item in Content.ItemsBelow(list, here.Item.Url).ToList())
                {
                    string relative = item.Url.Substring(here.Item.Url.Length + 1);
                    if (item.FileSystemObjectType == 1)
                    {
                        new SPFolder(this.web, target).SubFolders.Add(target + "/" + relative);
                    }
                    else if (item.File != null)
                    {
                        new SPFolder(this.web, Urls.Parent(target + "/" + relative)).Files.Add(target + "/" + relative, item.File.Content, true);
                    }
                }
            });
        }

        public override string ToString()
        {
            return this.url;
        }

        private Guid Remove(bool recycle)
        {
            Guid id = Guid.Empty;
            FarmStore.Write(f =>
            {
                Locator.Found here = this.Found;
                if (here == null)
                {
                    throw new FileNotFoundException("The folder " + this.ServerRelativeUrl + " does not exist.");
                }

                if (here.Item != null)
                {
                    id = Content.RemoveItem(this.web, here.List, here.Item, recycle);
                }
                else if (here.List == null || !object.ReferenceEquals(here.Folder, here.List.RootFolder))
                {
                    this.web.Data.Folders.RemoveAll(d => Urls.IsUnder("/" + d.Url, "/" + this.url));
                    this.web.Data.Files.RemoveAll(d => Urls.IsUnder("/" + d.Url, "/" + this.url));
                }
                else
                {
                    throw new SPException("The root folder of a list cannot be deleted; delete the list.");
                }
            });
            return id;
        }
    }
}

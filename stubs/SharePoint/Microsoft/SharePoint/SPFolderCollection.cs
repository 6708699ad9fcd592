// Stand-in for SharePoint Server 2013: the subfolders of a folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFolderCollection : IEnumerable
    {
        private readonly SPFolder folder;

        internal SPFolderCollection(SPFolder folder)
        {
            this.folder = folder;
        }

        public SPFolder Folder
        {
            get { return this.folder; }
        }

        private List<SPFolder> Folders
        {
            get { return Locator.SubFolders(this.folder.ParentWeb.Data, this.folder.WebRelativeUrl).Select(u => new SPFolder(this.folder.ParentWeb, u)).ToList(); }
        }

        public int Count
        {
            get { return this.Folders.Count; }
        }

        public SPFolder this[int index]
        {
            get { return this.Folders[index]; }
        }

        /// <summary>The subfolder with the name (or URL); throws when there is none.</summary>
        public SPFolder this[string urlOfFolder]
        {
            get
            {
                SPFolder found = this.Folders.FirstOrDefault(f => Locator.Same(f.Name, urlOfFolder) || Locator.Same(f.Url, this.Relative(urlOfFolder)));
                if (found == null)
                {
                    throw new ArgumentException("The folder " + urlOfFolder + " does not exist in " + this.folder.ServerRelativeUrl + ".");
                }

                return found;
            }
        }

        /// <summary>Creates the folder (a name, or a URL relative to the web or server); in a list it is a folder item.</summary>
        public SPFolder Add(string strUrl)
        {
            SPWeb web = this.folder.ParentWeb;
            string url = this.Relative(strUrl);
            FarmStore.Write(f =>
            {
                Locator.Found existing = Locator.Find(web, url);
                if (existing != null)
                {
                    if (existing.Folder != null)
                    {
                        return;
                    }

                    throw new SPException("A file with the name " + url + " already exists.");
                }

                string parent = Urls.Parent(url);
                WebData webData = web.Data;
                ListData list = Locator.ListFor(webData, parent);
                if (list != null && Locator.Find(web, parent) != null)
                {
                    Content.NewItem(web, list, parent, Urls.Leaf(url), SPFileSystemObjectType.Folder);
                }
                else if (list == null && (parent.Length == 0 || webData.Folders.Any(d => Locator.Same(d.Url, parent))))
                {
                    webData.Folders.Add(new FolderData { Url = url });
                }
                else
                {
                    throw new System.IO.DirectoryNotFoundException("The folder " + parent + " does not exist.");
                }
            });
            return new SPFolder(web, url);
        }

        public void Delete(string strUrl)
        {
            new SPFolder(this.folder.ParentWeb, this.Relative(strUrl)).Delete();
        }

        public IEnumerator GetEnumerator()
        {
            return this.Folders.GetEnumerator();
        }

        /// <summary>A web-relative URL from a name in this folder or a web- or server-relative URL.</summary>
        private string Relative(string url)
        {
            if (url.StartsWith("/", StringComparison.Ordinal) || url.Contains("://"))
            {
                return this.folder.ParentWeb.WebRelative(url);
            }

            url = url.Trim('/');
            if (!url.Contains("/") || (this.folder.WebRelativeUrl.Length > 0 && !url.StartsWith(this.folder.WebRelativeUrl + "/", StringComparison.OrdinalIgnoreCase)))
            {
                return this.folder.WebRelativeUrl.Length == 0 ? url : this.folder.WebRelativeUrl + "/" + url;
            }

            return url;
        }
    }
}

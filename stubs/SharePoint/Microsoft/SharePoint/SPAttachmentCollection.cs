// Stand-in for SharePoint Server 2013: the attachments of a list item (file names; bytes under Attachments/&lt;id&gt;/).
using System;
using System.Collections;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPAttachmentCollection : IEnumerable
    {
        private readonly SPListItem item;

        internal SPAttachmentCollection(SPListItem item)
        {
            this.item = item;
        }

        public int Count
        {
            get { return this.item.Data.Attachments.Count; }
        }

        public string this[int index]
        {
            get { return this.item.Data.Attachments[index].Name; }
        }

        /// <summary>The server-relative URL of the item's attachment folder, ending with a slash.</summary>
        public string UrlPrefix
        {
            get { return Urls.Combine(this.item.ParentList.RootFolder.ServerRelativeUrl, "Attachments/" + this.item.ID) + "/"; }
        }

        public void Add(string leafName, byte[] data)
        {
            FarmStore.Write(f =>
            {
                if (this.item.Data.Attachments.Any(a => Locator.Same(a.Name, leafName)))
                {
                    throw new SPException("A file with the name " + leafName + " already exists.");
                }

                this.item.Data.Attachments.Add(new FileData { Name = leafName, Url = this.item.ParentList.Data.RootFolder.Url + "/Attachments/" + this.item.ID + "/" + leafName, Content = (byte[])data.Clone() });
            });
        }

        public void Delete(string leafName)
        {
            FarmStore.Write(f => this.item.Data.Attachments.RemoveAll(a => Locator.Same(a.Name, leafName)));
        }

        /// <summary>The bytes of an attachment (stand-in access; SharePoint serves them as files under UrlPrefix).</summary>
        internal byte[] Open(string leafName)
        {
            FileData file = this.item.Data.Attachments.First(a => Locator.Same(a.Name, leafName));
            return (byte[])file.Content.Clone();
        }

        public IEnumerator GetEnumerator()
        {
            return this.item.Data.Attachments.Select(a => a.Name).ToList().GetEnumerator();
        }
    }
}

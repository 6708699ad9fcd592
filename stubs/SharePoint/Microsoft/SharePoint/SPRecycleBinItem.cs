// Stand-in for SharePoint Server 2013: an entry of the recycle bin.
using System;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public sealed class SPRecycleBinItem
    {
        private readonly SPSite site;
        private readonly RecycleBinItemData data;

        internal SPRecycleBinItem(SPSite site, RecycleBinItemData data)
        {
            this.site = site;
            this.data = data;
        }

        public Guid ID { get { return this.data.Id; } }

        public string Title { get { return this.data.Title; } }

        public string LeafName { get { return this.data.LeafName; } }

        public string DirName { get { return this.data.DirName; } }

        public SPRecycleBinItemType ItemType { get { return (SPRecycleBinItemType)this.data.ItemType; } }

        public Guid WebId { get { return this.data.WebId; } }

        public Guid ListId { get { return this.data.ListId; } }

        public DateTime DeletedDate { get { return this.data.DeletedDate; } }

        public int DeletedById { get { return this.data.DeletedById; } }

        public void Delete()
        {
            new SPRecycleBinItemCollection(this.site, null).Delete(new[] { this.data.Id });
        }
    }
}

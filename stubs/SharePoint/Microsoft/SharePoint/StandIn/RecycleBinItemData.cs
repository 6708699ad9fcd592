// Stand-in for SharePoint Server 2013: a stored recycle bin entry.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A deleted item, file, folder or list kept in the recycle bin, with what restores it.</summary>
    [Serializable]
    internal class RecycleBinItemData
    {
        public Guid Id = Guid.NewGuid();
        public int ItemType;
        public string Title;
        public string LeafName;
        public string DirName;
        public Guid WebId;
        public Guid ListId;
        public int DeletedById;
        public DateTime DeletedDate = DateTime.UtcNow;
        public ItemData Item;
        public List<ItemData> Children = new List<ItemData>();
        public ListData List;
    }
}

// Stand-in for SharePoint Server 2013: a file of a library checked out by its user.
using System;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// SharePoint's class also has TakeOverCheckOut and a CheckedOutBy user; this stub offers only
    /// the members below.
    /// </summary>
    public class SPCheckedOutFile
    {
        private readonly SPDocumentLibrary library;
        private readonly int itemId;

        internal SPCheckedOutFile(SPDocumentLibrary library, int itemId)
        {
            this.library = library;
            this.itemId = itemId;
        }

        private ItemData Item
        {
            get { return this.library.Data.FindItem(this.itemId); }
        }

        public int ListItemId
        {
            get { return this.itemId; }
        }

        public string LeafName
        {
            get { return this.Item.LeafName; }
        }

        public string Url
        {
            get { return this.Item.Url; }
        }

        public int CheckedOutById
        {
            get { return this.Item.File.CheckedOutById; }
        }

        public long Length
        {
            get { return this.Item.File.Content.LongLength; }
        }

        public DateTime TimeLastModified
        {
            get { return this.Item.File.Modified; }
        }

        public void Delete()
        {
            this.library.GetItemById(this.itemId).Delete();
        }
    }
}

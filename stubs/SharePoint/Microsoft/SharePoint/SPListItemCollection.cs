// Stand-in for SharePoint Server 2013: items of a list (all, or what a query found).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPListItemCollection : IEnumerable
    {
        private readonly SPList list;
        private readonly List<int> ids;

        internal SPListItemCollection(SPList list, List<int> ids, SPListItemCollectionPosition nextPosition = null)
        {
            this.list = list;
            this.ids = ids;
            this.ListItemCollectionPosition = nextPosition;
        }

        public SPList List
        {
            get { return this.list; }
        }

        public int Count
        {
            get { return this.ids.Count; }
        }

        /// <summary>Where the next page of a paged query starts; null on the last page.</summary>
        public SPListItemCollectionPosition ListItemCollectionPosition { get; private set; }

        public SPListItem this[int index]
        {
            get { return new SPListItem(this.list, this.ids[index]); }
        }

        public SPListItem this[Guid uniqueId]
        {
            get { return this.list.GetItemByUniqueId(uniqueId); }
        }

        /// <summary>A new item in the list's root folder; Update stores it.</summary>
        public SPListItem Add()
        {
            return this.list.AddItem();
        }

        public SPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
        {
            return this.list.AddItem(folderUrl, underlyingObjectType, leafName);
        }

        public void Delete(int index)
        {
            this[index].Delete();
            this.ids.RemoveAt(index);
        }

        public IEnumerator GetEnumerator()
        {
            return this.ids.Select(id => new SPListItem(this.list, id)).ToList().GetEnumerator();
        }
    }
}

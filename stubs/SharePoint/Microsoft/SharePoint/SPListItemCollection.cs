// Stand-in for SharePoint Server 2013: items of a list (all, or what a query found).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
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

        public SPListItem GetItemById(int id)
        {
            if (!this.ids.Contains(id))
            {
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            }

            return new SPListItem(this.list, id);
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

        public void DeleteItemById(int id)
        {
            new SPListItem(this.list, id).Delete();
            this.ids.Remove(id);
        }

        /// <summary>The items as a table: one column per field of the list (internal names), one row per item.</summary>
        public DataTable GetDataTable()
        {
            if (this.ids.Count == 0)
            {
                return null;
            }

            DataTable table = new DataTable();
            List<SPField> fields = this.list.Fields.Cast<SPField>().ToList();
            foreach (SPField field in fields)
            {
                if (!table.Columns.Contains(field.InternalName))
                {
                    table.Columns.Add(field.InternalName, typeof(object));
                }
            }

            foreach (SPListItem item in this)
            {
                DataRow row = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    row[column] = item[column.ColumnName] ?? DBNull.Value;
                }

                table.Rows.Add(row);
            }

            return table;
        }

        public IEnumerator GetEnumerator()
        {
            return this.ids.Select(id => new SPListItem(this.list, id)).ToList().GetEnumerator();
        }
    }
}

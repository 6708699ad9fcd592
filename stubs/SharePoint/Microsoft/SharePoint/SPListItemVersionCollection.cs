// Stand-in for SharePoint Server 2013: the versions of a list item, the current one first.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPListItemVersionCollection : IEnumerable
    {
        private readonly SPListItem item;

        internal SPListItemVersionCollection(SPListItem item)
        {
            this.item = item;
        }

        private List<int> Ids
        {
            get
            {
                ItemData data = this.item.Data;
                return new[] { data.UIVersion }.Concat(data.Versions.Select(v => v.VersionId).Where(v => v != data.UIVersion).OrderByDescending(v => v)).ToList();
            }
        }

        public int Count
        {
            get { return this.Ids.Count; }
        }

        public SPListItem ListItem
        {
            get { return this.item; }
        }

        public SPListItemVersion this[int index]
        {
            get { return new SPListItemVersion(this.item, this.Ids[index]); }
        }

        public SPListItemVersion GetVersionFromLabel(string versionLabel)
        {
            int id = this.Ids.FirstOrDefault(v => Content.VersionLabel(v) == versionLabel);
            return id == 0 ? null : new SPListItemVersion(this.item, id);
        }

        public IEnumerator GetEnumerator()
        {
            return this.Ids.Select(v => new SPListItemVersion(this.item, v)).ToList().GetEnumerator();
        }
    }
}

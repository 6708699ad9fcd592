// Stand-in for SharePoint Server 2013: a version of a list item (the current one or a former one) with its field values.
using System;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPListItemVersion
    {
        private readonly SPListItem item;
        private readonly int versionId;

        internal SPListItemVersion(SPListItem item, int versionId)
        {
            this.item = item;
            this.versionId = versionId;
        }

        private ItemVersionData Stored
        {
            get { return this.item.Data.Versions.FirstOrDefault(v => v.VersionId == this.versionId); }
        }

        public string VersionLabel
        {
            get { return Content.VersionLabel(this.versionId); }
        }

        public bool IsCurrentVersion
        {
            get { return this.versionId == this.item.Data.UIVersion; }
        }

        public SPListItem ListItem
        {
            get { return this.item; }
        }

        public DateTime Created
        {
            get { return this.IsCurrentVersion ? (DateTime)this.item["Modified"] : this.Stored.Created; }
        }

        public SPUser CreatedBy
        {
            get
            {
                int id = this.IsCurrentVersion ? Content.UserIdOf(this.item["Editor"] as string) : this.Stored.CreatedById;
                return id == 0 ? null : new SPUser(this.item.Web, id);
            }
        }

        public SPFileLevel Level
        {
            get { return this.versionId % 512 == 0 ? SPFileLevel.Published : SPFileLevel.Draft; }
        }

        public SPFieldCollection Fields
        {
            get { return this.item.Fields; }
        }

        public SPFileVersion FileVersion
        {
            get { return this.item.File == null || this.IsCurrentVersion ? null : this.item.File.Versions.GetVersionFromID(this.versionId); }
        }

        /// <summary>The field's value in this version.</summary>
        public object this[string fieldName]
        {
            get
            {
                if (this.IsCurrentVersion)
                {
                    return this.item[fieldName];
                }

                string name = this.item.ParentList.Data.FindField(fieldName) == null ? fieldName : this.item.ParentList.Data.FindField(fieldName).InternalName;
                if (name == "_UIVersionString")
                {
                    return this.VersionLabel;
                }

                object value;
                return this.Stored.Values.TryGetValue(name, out value) ? value : null;
            }
        }

        public void Delete()
        {
            FarmStore.Write(f => this.item.Data.Versions.RemoveAll(v => v.VersionId == this.versionId));
        }
    }
}

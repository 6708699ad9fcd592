// Stand-in for SharePoint Server 2013: a handle on a list item (a file, a folder or an item), or a new item until Update.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    /// <summary>Field values set through the indexer are written by Update (or SystemUpdate, which keeps Modified and Editor).</summary>
    public class SPListItem : SPItem
    {
        private readonly SPList list;
        private readonly Dictionary<string, object> changes = new Dictionary<string, object>(StringComparer.Ordinal);
        private Hashtable newProperties;
        private int id;
        private string newFolderUrl;
        private SPFileSystemObjectType newType;
        private string newLeafName;
        private ItemData data;
        private int generation;

        internal SPListItem(SPList list, int id)
        {
            this.list = list;
            this.id = id;
        }

        /// <summary>A new item, stored by its first Update.</summary>
        internal SPListItem(SPList list, string folderUrl, SPFileSystemObjectType type, string leafName)
        {
            this.list = list;
            this.newFolderUrl = folderUrl;
            this.newType = type;
            this.newLeafName = leafName;
        }

        internal ItemData Data
        {
            get
            {
                if (this.id == 0)
                {
                    return null;
                }

                if (this.data == null || this.generation != FarmStore.Generation)
                {
                    ItemData found = this.list.Data.FindItem(this.id);
                    if (found == null)
                    {
                        throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
                    }

                    this.data = found;
                    this.generation = FarmStore.Generation;
                }

                return this.data;
            }
        }

        public override int ID
        {
            get { return this.id; }
        }

        public Guid UniqueId
        {
            get { return this.id == 0 ? Guid.Empty : this.Data.UniqueId; }
        }

        public SPList ParentList
        {
            get { return this.list; }
        }

        public SPWeb Web
        {
            get { return this.list.ParentWeb; }
        }

        public string Title
        {
            get
            {
                object title = this["Title"];
                return title == null ? null : title.ToString();
            }
        }

        public string Name
        {
            get { return this.id == 0 ? this.newLeafName : this.Data.LeafName; }
        }

        public string DisplayName
        {
            get
            {
                string title = this.Title;
                return this.list.BaseType == SPBaseType.DocumentLibrary || string.IsNullOrEmpty(title) ? System.IO.Path.GetFileNameWithoutExtension(this.Name ?? string.Empty) : title;
            }
        }

        /// <summary>The item's URL relative to its web.</summary>
        public string Url
        {
            get { return this.Data.Url; }
        }

        public SPFileSystemObjectType FileSystemObjectType
        {
            get { return this.id == 0 ? this.newType : (SPFileSystemObjectType)this.Data.FileSystemObjectType; }
        }

        public SPFile File
        {
            get { return this.id == 0 || this.Data.File == null ? null : new SPFile(this.list.ParentWeb, this.Data.Url); }
        }

        public SPFolder Folder
        {
            get { return this.id == 0 || this.Data.Folder == null ? null : new SPFolder(this.list.ParentWeb, this.Data.Url); }
        }

        public SPContentType ContentType
        {
            get
            {
                string contentTypeId = this.id == 0 ? Content.DefaultContentTypeId(this.list.Data, this.newType == SPFileSystemObjectType.Folder) : this.Data.ContentTypeId;
                return this.list.ContentTypes[new SPContentTypeId(contentTypeId)];
            }
        }

        /// <summary>The id of the item's content type (as stored, also when the list has no such content type).</summary>
        public SPContentTypeId ContentTypeId
        {
            get { return new SPContentTypeId(this.id == 0 ? Content.DefaultContentTypeId(this.list.Data, this.newType == SPFileSystemObjectType.Folder) : this.Data.ContentTypeId); }
        }

        public override SPFieldCollection Fields
        {
            get { return this.list.Fields; }
        }

        public SPFileLevel Level
        {
            get { return (SPFileLevel)(int)this["_Level"]; }
        }

        public SPModerationInformation ModerationInformation
        {
            get { return this.list.EnableModeration ? new SPModerationInformation(this) : null; }
        }

        /// <summary>The property bag of the item's file or folder (for other items: the stored field values).</summary>
        public Hashtable Properties
        {
            get
            {
                if (this.id == 0)
                {
                    // A new item keeps its properties until its first Update stores them.
                    return this.newProperties ?? (this.newProperties = new Hashtable(StringComparer.OrdinalIgnoreCase));
                }

                ItemData item = this.Data;
                if (item.File != null)
                {
                    return item.File.Properties;
                }

                return item.Folder != null ? item.Folder.Properties : item.Properties ?? (item.Properties = new Hashtable(StringComparer.OrdinalIgnoreCase));
            }
        }

        public SPAttachmentCollection Attachments
        {
            get { return new SPAttachmentCollection(this); }
        }

        public SPAudit Audit
        {
            get { return new SPAudit(this.list.ParentWeb.Site, this.UniqueId.ToString(), this.Data.File != null ? SPAuditItemType.Document : SPAuditItemType.ListItem, (string)this["FileRef"]); }
        }

        public SPListItemVersionCollection Versions
        {
            get { return new SPListItemVersionCollection(this); }
        }

        public override object this[string fieldName]
        {
            get
            {
                object value;
                if (this.changes.TryGetValue(this.InternalName(fieldName), out value))
                {
                    return value;
                }

                if (this.id == 0)
                {
                    return null;
                }

                string name = this.InternalName(fieldName);
                if (ItemValues.IsComputed(name))
                {
                    return ItemValues.Computed(this.list.ParentWeb, this.list.Data, this.Data, name);
                }

                if (!this.Data.Values.TryGetValue(name, out value))
                {
                    return null;
                }

                // A publishing image field gives its value as an ImageFieldValue, as SharePoint does.
                FieldData field = this.list.Data.FindField(name);
                return field != null && field.TypeAsString == "Image" && value is string ? new Publishing.Fields.ImageFieldValue((string)value) : value;
            }

            set
            {
                string name = this.InternalName(fieldName);
                this.changes[name] = ItemValues.Normalize(this.list.ParentWeb, this.list.Data.FindField(name), value);
            }
        }

        public object this[Guid fieldId]
        {
            get { return this[this.list.Fields[fieldId].InternalName]; }
            set { this[this.list.Fields[fieldId].InternalName] = value; }
        }

        public object this[int index]
        {
            get { return this[this.list.Fields[index].InternalName]; }
            set { this[this.list.Fields[index].InternalName] = value; }
        }

        public override void Update()
        {
            this.Write(true, true);
        }

        public void SystemUpdate()
        {
            this.Write(false, false);
        }

        public void SystemUpdate(bool incrementListItemVersion)
        {
            this.Write(false, incrementListItemVersion);
        }

        public override void Delete()
        {
            FarmStore.Write(f => Content.RemoveItem(this.list.ParentWeb, this.list.Data, this.Data, false));
        }

        public Guid Recycle()
        {
            Guid entry = Guid.Empty;
            FarmStore.Write(f => entry = Content.RemoveItem(this.list.ParentWeb, this.list.Data, this.Data, true));
            return entry;
        }

        public override string ToString()
        {
            return this.Name;
        }

        internal override List<RoleAssignmentData> RoleAssignmentData
        {
            get
            {
                ItemData item = this.Data;
                if (item.HasUniqueRoleAssignments)
                {
                    return item.RoleAssignments;
                }

                // A folder with unique permissions passes them to the items in it.
                ListData listData = this.list.Data;
                for (string folder = item.FolderUrl; folder.Length > 0 && !Locator.Same(folder, listData.RootFolder.Url); folder = Urls.Parent(folder))
                {
                    ItemData parent = listData.Items.FirstOrDefault(i => i.FileSystemObjectType == 1 && Locator.Same(i.Url, folder));
                    if (parent != null && parent.HasUniqueRoleAssignments)
                    {
                        return parent.RoleAssignments;
                    }
                }

                return this.list.RoleAssignmentData;
            }
        }

        internal override SPWeb SecurableWeb
        {
            get { return this.list.ParentWeb; }
        }

        internal override bool UniqueAssignments
        {
            get { return this.Data.HasUniqueRoleAssignments; }
            set { this.Data.HasUniqueRoleAssignments = value; }
        }

        internal override List<RoleAssignmentData> OwnAssignments
        {
            get { return this.Data.RoleAssignments; }
        }

        internal override List<RoleAssignmentData> InheritedAssignments
        {
            get
            {
                bool unique = this.Data.HasUniqueRoleAssignments;
                this.Data.HasUniqueRoleAssignments = false;
                try
                {
                    return this.RoleAssignmentData;
                }
                finally
                {
                    this.Data.HasUniqueRoleAssignments = unique;
                }
            }
        }

        private string InternalName(string fieldName)
        {
            if (ItemValues.IsComputed(fieldName))
            {
                return fieldName;
            }

            FieldData field = this.list.Data.FindField(fieldName);
            if (field == null)
            {
                throw new ArgumentException("Value does not fall within the expected range. (Field '" + fieldName + "' does not exist in the list '" + this.list.Title + "'.)");
            }

            return field.InternalName;
        }

        /// <summary>Stores the new item or the changed values; Modified and Editor are stamped unless set or a system update.</summary>
        private void Write(bool stamp, bool newVersion)
        {
            FarmStore.Write(f =>
            {
                ListData listData = this.list.Data;
                SPWeb web = this.list.ParentWeb;
                ItemData item;
                bool created = this.id == 0;
                if (created)
                {
                    string leaf = this.newLeafName;
                    object value;
                    if (string.IsNullOrEmpty(leaf) && this.changes.TryGetValue("FileLeafRef", out value) && value != null)
                    {
                        leaf = value.ToString();
                    }

                    if (this.newType == SPFileSystemObjectType.Folder)
                    {
                        if (string.IsNullOrEmpty(leaf) && this.changes.TryGetValue("Title", out value) && value != null)
                        {
                            leaf = value.ToString();
                        }

                        if (string.IsNullOrEmpty(leaf) || Locator.Find(web, Urls.Combine("/" + this.newFolderUrl, leaf).TrimStart('/')) != null)
                        {
                            throw new SPException("A folder named \"" + leaf + "\" already exists, or the folder has no name.");
                        }
                    }

                    item = Content.NewItem(web, listData, this.newFolderUrl, this.newType == SPFileSystemObjectType.Folder ? leaf : null, this.newType);
                    this.id = item.Id;
                    if (this.newProperties != null)
                    {
                        Hashtable bag = item.File != null ? item.File.Properties : item.Folder != null ? item.Folder.Properties : item.Properties ?? (item.Properties = new Hashtable(StringComparer.OrdinalIgnoreCase));
                        foreach (DictionaryEntry entry in this.newProperties)
                        {
                            bag[entry.Key] = entry.Value;
                        }

                        this.newProperties = null;
                    }
                }
                else
                {
                    item = this.Data;
                    if (newVersion && (item.File == null || item.File.CheckedOutById == 0))
                    {
                        Content.NextVersion(listData, item, false);
                    }
                }

                foreach (KeyValuePair<string, object> change in this.changes)
                {
                    switch (change.Key)
                    {
                        case "FileLeafRef":
                            string leaf = change.Value == null ? null : change.Value.ToString();
                            if (!string.IsNullOrEmpty(leaf) && leaf != item.LeafName && (item.File != null || item.Folder != null))
                            {
                                Content.MoveItem(listData, item, item.FolderUrl, leaf);
                            }

                            break;
                        case "ContentTypeId":
                            item.ContentTypeId = change.Value == null ? item.ContentTypeId : change.Value.ToString();
                            break;
                        case "ContentType":
                            ContentTypeData type = listData.ContentTypes.FirstOrDefault(c => string.Equals(c.Name, change.Value as string, StringComparison.OrdinalIgnoreCase));
                            if (type != null)
                            {
                                item.ContentTypeId = type.Id;
                            }

                            break;
                        case "_ModerationStatus":
                            item.ModerationStatus = Convert.ToInt32(change.Value);
                            break;
                        default:
                            if (!ItemValues.IsComputed(change.Key))
                            {
                                item.Values[change.Key] = change.Value;
                            }

                            break;
                    }
                }

                if (stamp)
                {
                    if (!this.changes.ContainsKey("Modified"))
                    {
                        item.Values["Modified"] = DateTime.Now;
                    }

                    if (!this.changes.ContainsKey("Editor"))
                    {
                        item.Values["Editor"] = Content.UserValue(web.Site.Data, Content.CurrentUserId(web));
                    }
                }

                listData.LastItemModifiedDate = DateTime.UtcNow;
                if (!created)
                {
                    Content.LogChange(web, listData, item, stamp ? SPChangeType.Update : SPChangeType.SystemUpdate);
                }

                this.changes.Clear();
                this.data = item;
                this.generation = FarmStore.Generation;
            });
        }
    }
}

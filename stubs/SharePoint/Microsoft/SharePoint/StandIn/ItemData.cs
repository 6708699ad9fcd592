// Stand-in for SharePoint Server 2013: the stored state of a list item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A list item: its field values, its file or folder, versions and role assignments.</summary>
    [Serializable]
    internal class ItemData
    {
        public int Id;
        public Guid UniqueId = Guid.NewGuid();
        public int FileSystemObjectType;
        /// <summary>Web-relative URL of the folder holding the item.</summary>
        public string FolderUrl;
        public string LeafName;
        public string ContentTypeId;
        public Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.Ordinal);
        public FileData File;
        public FolderData Folder;
        public int UIVersion = 512;
        public int ModerationStatus;
        public List<ItemVersionData> Versions = new List<ItemVersionData>();
        public bool HasUniqueRoleAssignments;
        public List<RoleAssignmentData> RoleAssignments = new List<RoleAssignmentData>();
        public List<FileData> Attachments = new List<FileData>();
        [OptionalField]
        public Hashtable Properties = new Hashtable(StringComparer.OrdinalIgnoreCase);
        [OptionalField]
        public List<WorkflowInstanceData> Workflows = new List<WorkflowInstanceData>();

        public string Url
        {
            get { return string.IsNullOrEmpty(this.FolderUrl) ? this.LeafName : this.FolderUrl + "/" + this.LeafName; }
        }
    }
}

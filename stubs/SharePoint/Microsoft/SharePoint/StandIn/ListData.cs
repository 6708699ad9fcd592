// Stand-in for SharePoint Server 2013: the stored state of a list or document library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A list: its settings, fields, content types, views and items.</summary>
    [Serializable]
    internal class ListData
    {
        public Guid Id;
        public string Title;
        public string Description;
        public int BaseType;
        public int BaseTemplate;
        public FolderData RootFolder = new FolderData();
        public List<FieldData> Fields = new List<FieldData>();
        public List<ContentTypeData> ContentTypes = new List<ContentTypeData>();
        public bool ContentTypesEnabled;
        public List<ViewData> Views = new List<ViewData>();
        public List<ItemData> Items = new List<ItemData>();
        public int NextItemId = 1;
        public bool EnableVersioning;
        public bool EnableMinorVersions;
        public int MajorVersionLimit;
        public int MajorWithMinorVersionsLimit;
        public bool ForceCheckout;
        public bool EnableModeration;
        public bool EnableAttachments = true;
        public bool EnableFolderCreation = true;
        public bool Hidden;
        public bool OnQuickLaunch;
        public bool AllowDeletion = true;
        public int DraftVersionVisibility;
        public DateTime Created = DateTime.UtcNow;
        public DateTime LastItemModifiedDate = DateTime.UtcNow;
        public DateTime LastItemDeletedDate = DateTime.UtcNow;
        public int AuthorId;
        public bool HasUniqueRoleAssignments;
        public List<RoleAssignmentData> RoleAssignments = new List<RoleAssignmentData>();
        public List<EventReceiverData> EventReceivers = new List<EventReceiverData>();
        [OptionalField]
        public bool EnableAssignToEmail;
        [OptionalField]
        public Guid TemplateFeatureId;
        [OptionalField]
        public List<WorkflowAssociationData> WorkflowAssociations = new List<WorkflowAssociationData>();

        public ItemData FindItem(int id)
        {
            return this.Items.Find(i => i.Id == id);
        }

        public FieldData FindField(string name)
        {
            return this.Fields.Find(f => string.Equals(f.InternalName, name, StringComparison.Ordinal))
                ?? this.Fields.Find(f => string.Equals(f.Title, name, StringComparison.Ordinal))
                ?? this.Fields.Find(f => string.Equals(f.InternalName, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}

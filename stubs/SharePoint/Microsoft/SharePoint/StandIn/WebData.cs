// Stand-in for SharePoint Server 2013: the stored state of a web (site).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A web: its lists, folders and files outside lists, site columns, content types, property bag and role assignments.</summary>
    [Serializable]
    internal class WebData
    {
        public Guid Id;
        public Guid ParentWebId;
        public string ServerRelativeUrl;
        public string Title;
        public string Description;
        public string Template;
        public short Configuration;
        public uint Language = 1033;
        public DateTime Created = DateTime.UtcNow;
        public DateTime LastItemModifiedDate = DateTime.UtcNow;
        public int AuthorId;
        public Hashtable Properties = new Hashtable(StringComparer.OrdinalIgnoreCase);
        public List<ListData> Lists = new List<ListData>();
        public List<FolderData> Folders = new List<FolderData>();
        public List<FileData> Files = new List<FileData>();
        public List<FieldData> Fields = new List<FieldData>();
        public List<ContentTypeData> ContentTypes = new List<ContentTypeData>();
        public List<int> UserIds = new List<int>();
        public List<Guid> Features = new List<Guid>();
        public bool HasUniqueRoleAssignments;
        public List<RoleAssignmentData> RoleAssignments = new List<RoleAssignmentData>();
        public int AssociatedOwnerGroupId;
        public int AssociatedMemberGroupId;
        public int AssociatedVisitorGroupId;
        [OptionalField]
        public string MasterUrl;
        [OptionalField]
        public string CustomMasterUrl;
        [OptionalField]
        public int AnonymousState;
        [OptionalField]
        public string Theme;
        [OptionalField]
        public short Collation = 25;
        [OptionalField]
        public bool Time24;
        [OptionalField]
        public uint FirstDayOfWeek;
        public short FirstWeekOfYear;
        public short CalendarType;
        [OptionalField]
        public uint LocaleId;
        [OptionalField]
        public bool NavigationUseShared;
        [OptionalField]
        public List<NavigationNodeData> TopNavigationBar = new List<NavigationNodeData>();
        [OptionalField]
        public List<NavigationNodeData> QuickLaunch = new List<NavigationNodeData>();
        [OptionalField]
        public int NextNavigationNodeId = 1000;

        public ListData FindList(Guid id)
        {
            return this.Lists.Find(l => l.Id == id);
        }
    }
}

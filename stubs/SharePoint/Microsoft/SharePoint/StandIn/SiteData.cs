// Stand-in for SharePoint Server 2013: the stored state of a site collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A site collection: its webs, users and groups, role definitions, audit log and recycle bin.</summary>
    [Serializable]
    internal class SiteData
    {
        public Guid Id;
        public Guid WebApplicationId;
        public Guid ContentDatabaseId;
        public string ServerRelativeUrl;
        public DateTime Created = DateTime.UtcNow;
        public int NextPrincipalId = 1;
        public int AuditFlags;
        public bool ReadOnly;
        public long QuotaStorageMaximumLevel;
        public List<WebData> Webs = new List<WebData>();
        public List<UserData> Users = new List<UserData>();
        public List<GroupData> Groups = new List<GroupData>();
        public List<RoleDefinitionData> RoleDefinitions = new List<RoleDefinitionData>();
        public List<AuditEntryData> AuditEntries = new List<AuditEntryData>();
        public List<RecycleBinItemData> RecycleBin = new List<RecycleBinItemData>();
        public List<Guid> Features = new List<Guid>();
        public List<ChangeData> Changes = new List<ChangeData>();
        [OptionalField]
        public bool TrimAuditLog;
        [OptionalField]
        public int AuditLogTrimmingRetention;
        [OptionalField]
        public string AuditLogTrimmingCallout;
        [OptionalField]
        public bool ReadLocked;

        public WebData RootWeb
        {
            get { return this.Webs.Find(w => w.ParentWebId == Guid.Empty); }
        }

        public WebData FindWeb(Guid id)
        {
            return this.Webs.Find(w => w.Id == id);
        }

        public UserData FindUser(int id)
        {
            return this.Users.Find(u => u.Id == id);
        }

        public UserData FindUser(string loginName)
        {
            return this.Users.Find(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
        }

        public GroupData FindGroup(int id)
        {
            return this.Groups.Find(g => g.Id == id);
        }
    }
}

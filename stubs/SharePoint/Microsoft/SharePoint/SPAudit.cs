// Stand-in for SharePoint Server 2013: the audit settings of a site collection and writing audit entries for an object.
using System;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public sealed class SPAudit
    {
        private readonly SPSite site;
        private readonly string itemId;
        private readonly SPAuditItemType itemType;
        private readonly string location;
        private int pendingFlags = -1;

        internal SPAudit(SPSite site)
            : this(site, site.ID.ToString(), SPAuditItemType.Site, site.ServerRelativeUrl)
        {
        }

        internal SPAudit(SPSite site, string itemId, SPAuditItemType itemType, string location)
        {
            this.site = site;
            this.itemId = itemId;
            this.itemType = itemType;
            this.location = location;
        }

        /// <summary>What the site collection audits; Update writes a change.</summary>
        public SPAuditMaskType AuditFlags
        {
            get { return this.pendingFlags >= 0 ? (SPAuditMaskType)this.pendingFlags : (SPAuditMaskType)this.site.Data.AuditFlags; }
            set { this.pendingFlags = (int)value; }
        }

        public void Update()
        {
            if (this.pendingFlags >= 0)
            {
                int flags = this.pendingFlags;
                FarmStore.Write(f => this.site.Data.AuditFlags = flags);
                this.pendingFlags = -1;
            }
        }

        public void WriteAuditEvent(SPAuditEventType eventType, string sourceName, string xmlData)
        {
            this.WriteAuditEvent(eventType.ToString(), sourceName, xmlData, eventType);
        }

        public void WriteAuditEvent(string eventName, string sourceName, string xmlData)
        {
            this.WriteAuditEvent(eventName, sourceName, xmlData, SPAuditEventType.Custom);
        }

        /// <summary>The site collection's audit entries for this object (all of them for the site collection).</summary>
        public SPAuditEntryCollection GetEntries()
        {
            return new SPAuditEntryCollection(this.site.Data.AuditEntries.Where(e => this.itemType == SPAuditItemType.Site || e.ItemId == this.itemId).Select(e => new SPAuditEntry(e)).ToList());
        }

        private void WriteAuditEvent(string eventName, string sourceName, string xmlData, SPAuditEventType eventType)
        {
            FarmStore.Write(f =>
            {
                SiteData data = this.site.Data;
                UserData user = data.FindUser(this.site.LoginName);
                data.AuditEntries.Add(new AuditEntryData
                {
                    SiteId = this.site.ID,
                    ItemId = this.itemId,
                    ItemType = (int)this.itemType,
                    UserId = user == null ? 0 : user.Id,
                    DocLocation = this.location,
                    Occurred = DateTime.UtcNow,
                    Event = (int)eventType,
                    EventName = eventName,
                    SourceName = sourceName,
                    EventData = xmlData,
                    MachineName = Environment.MachineName,
                });
            });
        }
    }
}

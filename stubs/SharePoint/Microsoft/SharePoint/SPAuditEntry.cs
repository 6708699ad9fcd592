// Stand-in for SharePoint Server 2013: one entry of the audit log.
using System;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public sealed class SPAuditEntry
    {
        private readonly AuditEntryData data;

        internal SPAuditEntry(AuditEntryData data)
        {
            this.data = data;
        }

        public Guid SiteId { get { return this.data.SiteId; } }

        public Guid ItemId { get { Guid id; return Guid.TryParse(this.data.ItemId, out id) ? id : Guid.Empty; } }

        public SPAuditItemType ItemType { get { return (SPAuditItemType)this.data.ItemType; } }

        public int UserId { get { return this.data.UserId; } }

        public string DocLocation { get { return this.data.DocLocation; } }

        public DateTime Occurred { get { return this.data.Occurred; } }

        public SPAuditEventType Event { get { return (SPAuditEventType)this.data.Event; } }

        public string EventName { get { return this.data.EventName; } }

        public string SourceName { get { return this.data.SourceName; } }

        public string EventData { get { return this.data.EventData; } }

        public string MachineName { get { return this.data.MachineName; } }
    }
}

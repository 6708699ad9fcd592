// Stand-in for SharePoint Server 2013: a stored audit log entry.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>One entry of a site collection's audit log.</summary>
    [Serializable]
    internal class AuditEntryData
    {
        public Guid SiteId;
        public string ItemId;
        public int ItemType;
        public int UserId;
        public string DocLocation;
        public DateTime Occurred;
        public int Event;
        public string EventName;
        public string SourceName;
        public string EventData;
        public string MachineName;
    }
}

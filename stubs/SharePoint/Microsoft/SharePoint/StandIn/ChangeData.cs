// Stand-in for SharePoint Server 2013: a stored change log entry.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>One entry of a site collection's change log.</summary>
    [Serializable]
    internal class ChangeData
    {
        public Guid SiteId;
        public long Number;
        public DateTime Time;
        public int ChangeType;
        public int ObjectType;
        public Guid WebId;
        public Guid ListId;
        public int ItemId;
        public Guid UniqueId;
    }
}

// Stand-in for SharePoint Server 2013: an entry of the change log.
using System;

namespace Microsoft.SharePoint
{
    public class SPChange
    {
        internal SPChange(Guid siteId, SPChangeType changeType, DateTime time, SPChangeToken changeToken)
        {
            this.SiteId = siteId;
            this.ChangeType = changeType;
            this.Time = time;
            this.ChangeToken = changeToken;
        }

        public Guid SiteId { get; private set; }

        public SPChangeType ChangeType { get; private set; }

        /// <summary>When the change was made (UTC).</summary>
        public DateTime Time { get; private set; }

        public SPChangeToken ChangeToken { get; private set; }
    }
}

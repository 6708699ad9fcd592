// Stand-in for SharePoint Server 2013: a change of a file outside lists.
using System;

namespace Microsoft.SharePoint
{
    public sealed class SPChangeFile : SPChange
    {
        internal SPChangeFile(Guid siteId, SPChangeType changeType, DateTime time, SPChangeToken changeToken, Guid webId, Guid uniqueId)
            : base(siteId, changeType, time, changeToken)
        {
            this.WebId = webId;
            this.UniqueId = uniqueId;
        }

        public Guid WebId { get; private set; }

        public Guid UniqueId { get; private set; }
    }
}

// Stand-in for SharePoint Server 2013: a change of a list item.
using System;

namespace Microsoft.SharePoint
{
    public sealed class SPChangeItem : SPChange
    {
        internal SPChangeItem(Guid siteId, SPChangeType changeType, DateTime time, SPChangeToken changeToken, Guid webId, Guid listId, int id, Guid uniqueId)
            : base(siteId, changeType, time, changeToken)
        {
            this.WebId = webId;
            this.ListId = listId;
            this.Id = id;
            this.UniqueId = uniqueId;
        }

        public Guid WebId { get; private set; }

        public Guid ListId { get; private set; }

        public int Id { get; private set; }

        public Guid UniqueId { get; private set; }
    }
}

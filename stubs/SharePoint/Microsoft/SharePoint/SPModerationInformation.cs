// Stand-in for SharePoint Server 2013: the approval status of an item.
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public sealed class SPModerationInformation
    {
        private readonly SPListItem item;

        internal SPModerationInformation(SPListItem item)
        {
            this.item = item;
        }

        public SPModerationStatusType Status
        {
            get { return (SPModerationStatusType)this.item.Data.ModerationStatus; }
            set { this.item["_ModerationStatus"] = (int)value; }
        }

        public string Comment
        {
            get { return this.item.Data.Values.ContainsKey("_ModerationComments") ? this.item.Data.Values["_ModerationComments"] as string : null; }
            // This stub stores the comment at once, without the item's Update; SharePoint keeps it
            // until the item is updated.
            set { this.item.Data.Values["_ModerationComments"] = value; }
        }
    }
}

// Stand-in for SharePoint Server 2013: the approval status of an item.
namespace Microsoft.SharePoint
{
    public enum SPModerationStatusType
    {
        Approved = 0,
        Denied = 1,
        Pending = 2,
        Draft = 3,
        Scheduled = 4
    }
}

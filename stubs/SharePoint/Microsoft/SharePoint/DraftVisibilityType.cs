// Stand-in for SharePoint Server 2013: who sees draft versions of a list's items.
namespace Microsoft.SharePoint
{
    public enum DraftVisibilityType
    {
        Reader = 0,
        Author = 1,
        Approver = 2
    }
}

// Stand-in for SharePoint Server 2013: the kinds of objects audit entries are about.
namespace Microsoft.SharePoint
{
    public enum SPAuditItemType
    {
        Document = 1,
        ListItem = 3,
        List = 4,
        Folder = 5,
        Web = 6,
        Site = 7
    }
}

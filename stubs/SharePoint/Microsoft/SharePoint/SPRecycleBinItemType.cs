// Stand-in for SharePoint Server 2013: the kinds of recycle bin entries.
namespace Microsoft.SharePoint
{
    public enum SPRecycleBinItemType
    {
        None = 0,
        File = 1,
        FileVersion = 2,
        ListItem = 3,
        List = 4,
        Folder = 5,
        FolderWithLists = 6,
        Attachment = 7,
        ListItemVersion = 8,
        CascadeParent = 9,
        Web = 10
    }
}

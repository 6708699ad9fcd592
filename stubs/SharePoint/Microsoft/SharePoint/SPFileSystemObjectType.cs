// Stand-in for SharePoint Server 2013: whether a list item is a file, a folder or neither.
namespace Microsoft.SharePoint
{
    public enum SPFileSystemObjectType
    {
        Invalid = -1,
        File = 0,
        Folder = 1,
        Web = 2
    }
}

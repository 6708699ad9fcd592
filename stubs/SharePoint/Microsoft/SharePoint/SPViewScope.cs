// Stand-in for SharePoint Server 2013: which items of which folders a view shows.
namespace Microsoft.SharePoint
{
    public enum SPViewScope
    {
        Default = 0,
        Recursive = 1,
        RecursiveAll = 2,
        FilesOnly = 3
    }
}

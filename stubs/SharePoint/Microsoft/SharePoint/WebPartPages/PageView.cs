// Stand-in for SharePoint Server 2013: the view of a Web Part page (shared or personal).
namespace Microsoft.SharePoint.WebPartPages
{
    internal enum PageView
    {
        Shared = 0,
        Personal = 1
    }
}

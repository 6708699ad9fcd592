// Stand-in for SharePoint Server 2013: the views of a web part page (internal in SharePoint).
namespace Microsoft.SharePoint.WebPartPages
{
    internal enum PageView
    {
        Shared = 0,
        Personal = 1
    }
}

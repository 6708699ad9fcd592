// Stand-in for SharePoint Server 2013: the storage kinds of web part properties.
namespace Microsoft.SharePoint.WebPartPages
{
    public enum Storage
    {
        None = 0,
        Personal = 1,
        Shared = 2
    }
}

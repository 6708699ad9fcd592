// Stand-in for SharePoint Server 2013: whether a page is customized.
namespace Microsoft.SharePoint
{
    public enum SPCustomizedPageStatus
    {
        None = 0,
        Uncustomized = 1,
        Customized = 2
    }
}

// Stand-in for SharePoint Server 2013: the sizes of file icons.
namespace Microsoft.SharePoint.Utilities
{
    public enum IconSize
    {
        Size16 = 0,
        Size32 = 1,
        Size256 = 2
    }
}

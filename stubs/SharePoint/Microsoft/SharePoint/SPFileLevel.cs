// Stand-in for SharePoint Server 2013: the publishing level of a file.
namespace Microsoft.SharePoint
{
    public enum SPFileLevel
    {
        Published = 1,
        Draft = 2,
        Checkout = 255
    }
}

// Stand-in for SharePoint Server 2013: whether a URL field shows a link or a picture.
namespace Microsoft.SharePoint
{
    public enum SPUrlFieldFormatType
    {
        Hyperlink = 0,
        Image = 1
    }
}

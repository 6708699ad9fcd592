// Stand-in for SharePoint Server 2013: how rich text is edited.
namespace Microsoft.SharePoint
{
    public enum SPRichTextMode
    {
        Compatible = 0,
        FullHtml = 1,
        HtmlAsXml = 2,
        ThemeHtml = 3
    }
}

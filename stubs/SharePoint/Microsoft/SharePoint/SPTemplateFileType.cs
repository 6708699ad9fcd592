// Stand-in for SharePoint Server 2013: the kinds of pages a file can be made from.
namespace Microsoft.SharePoint
{
    public enum SPTemplateFileType
    {
        StandardPage = 0,
        WikiPage = 1,
        FormPage = 2
    }
}

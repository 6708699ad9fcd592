// Stand-in for SharePoint Server 2013: the ids of SharePoint's own content types.
namespace Microsoft.SharePoint
{
    public sealed class SPBuiltInContentTypeId
    {
        public static readonly SPContentTypeId Item = new SPContentTypeId("0x01");
        public static readonly SPContentTypeId Document = new SPContentTypeId("0x0101");
        public static readonly SPContentTypeId Folder = new SPContentTypeId("0x0120");
        public static readonly SPContentTypeId DocumentSet = new SPContentTypeId("0x0120D520");
    }
}

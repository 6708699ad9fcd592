// Stand-in for SharePoint Server 2013: the ids of SharePoint's own content types.
namespace Microsoft.SharePoint
{
    public sealed class SPBuiltInContentTypeId
    {
        public static readonly SPContentTypeId System = new SPContentTypeId("0x");
        public static readonly SPContentTypeId Item = new SPContentTypeId("0x01");
        public static readonly SPContentTypeId Document = new SPContentTypeId("0x0101");
        public static readonly SPContentTypeId Folder = new SPContentTypeId("0x0120");
        public static readonly SPContentTypeId DocumentSet = new SPContentTypeId("0x0120D520");
        public static readonly SPContentTypeId Event = new SPContentTypeId("0x0102");
        public static readonly SPContentTypeId Link = new SPContentTypeId("0x0105");
        public static readonly SPContentTypeId Contact = new SPContentTypeId("0x0106");
        public static readonly SPContentTypeId Message = new SPContentTypeId("0x0107");
        public static readonly SPContentTypeId WorkflowHistory = new SPContentTypeId("0x0109");
        public static readonly SPContentTypeId Picture = new SPContentTypeId("0x010102");
        public static readonly SPContentTypeId WebPartPage = new SPContentTypeId("0x01010901");
        public static readonly SPContentTypeId Discussion = new SPContentTypeId("0x012002");
    }
}

// Stand-in for SharePoint Server 2013: the base types of lists.
namespace Microsoft.SharePoint
{
    public enum SPBaseType
    {
        UnspecifiedBaseType = -1,
        GenericList = 0,
        DocumentLibrary = 1,
        Unused = 2,
        DiscussionBoard = 3,
        Survey = 4,
        Issue = 5,
        UnknownBaseType = 6
    }
}

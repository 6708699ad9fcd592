// Stand-in for SharePoint Server 2013: the kinds of objects in the change log.
namespace Microsoft.SharePoint
{
    public enum SPChangeObjectType
    {
        Item = 1,
        List = 2,
        Web = 3,
        Site = 4,
        File = 5,
        Folder = 6,
        Alert = 7,
        User = 8,
        Group = 9,
        ContentType = 10,
        Field = 11,
        SecurityPolicy = 12,
        View = 13
    }
}

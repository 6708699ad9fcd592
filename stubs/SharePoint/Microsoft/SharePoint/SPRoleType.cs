// Stand-in for SharePoint Server 2013: the built-in kinds of role definitions.
namespace Microsoft.SharePoint
{
    public enum SPRoleType
    {
        None = 0,
        Guest = 1,
        Reader = 2,
        Contributor = 3,
        WebDesigner = 4,
        Administrator = 5,
        Editor = 6
    }
}

// Stand-in for SharePoint Server 2013: whether a user field takes groups.
namespace Microsoft.SharePoint
{
    public enum SPFieldUserSelectionMode
    {
        PeopleOnly = 0,
        PeopleAndGroups = 1
    }
}

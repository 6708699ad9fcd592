// Stand-in for SharePoint Server 2013: the kinds of changes in the change log.
namespace Microsoft.SharePoint
{
    public enum SPChangeType
    {
        Add = 1,
        Update = 2,
        Delete = 3,
        Rename = 4,
        MoveAway = 5,
        MoveInto = 6,
        Restore = 7,
        RoleAdd = 8,
        RoleDelete = 9,
        RoleUpdate = 10,
        AssignmentAdd = 11,
        AssignmentDelete = 12,
        MemberAdd = 13,
        MemberDelete = 14,
        SystemUpdate = 15,
        Navigation = 16,
        ScopeAdd = 17,
        ScopeDelete = 18,
        ListContentTypeAdd = 19,
        ListContentTypeDelete = 20
    }
}

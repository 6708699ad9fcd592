// Stand-in for SharePoint Server 2013: the kinds of audit events (SharePoint's values).
namespace Microsoft.SharePoint
{
    public enum SPAuditEventType
    {
        CheckOut = 1,
        CheckIn = 2,
        View = 3,
        Delete = 4,
        Update = 5,
        ProfileChange = 6,
        ChildDelete = 7,
        SchemaChange = 8,
        SecGroupCreate = 10,
        SecGroupDelete = 11,
        SecGroupMemberAdd = 12,
        SecGroupMemberDel = 13,
        SecRoleDefCreate = 14,
        SecRoleDefDelete = 15,
        SecRoleDefModify = 16,
        SecRoleDefBreakInherit = 17,
        SecRoleBindUpdate = 18,
        SecRoleBindInherit = 19,
        SecRoleBindBreakInherit = 20,
        EventsDeleted = 21,
        Workflow = 22,
        Copy = 23,
        Move = 24,
        AuditMaskChange = 25,
        Search = 26,
        ChildMove = 27,
        FileFragmentWrite = 28,
        Undelete = 29,
        AppPermissionGrant = 30,
        AppPermissionDelete = 31,
        Custom = 100
    }
}

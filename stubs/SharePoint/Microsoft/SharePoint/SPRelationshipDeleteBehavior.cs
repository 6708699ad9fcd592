// Stand-in for SharePoint Server 2013: what deleting a looked-up item does.
namespace Microsoft.SharePoint
{
    public enum SPRelationshipDeleteBehavior
    {
        None = 0,
        Cascade = 1,
        Restrict = 2
    }
}

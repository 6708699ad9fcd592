// Stand-in for SharePoint Server 2013: the mode a field control renders in.
namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode
    {
        Invalid = 0,
        Display = 1,
        Edit = 2,
        New = 3
    }
}

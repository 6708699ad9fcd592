// Stand-in for SharePoint Server 2013: how a timer job is locked while it runs.
namespace Microsoft.SharePoint.Administration
{
    public enum SPJobLockType
    {
        None = 0,
        ContentDatabase = 1,
        Job = 2
    }
}

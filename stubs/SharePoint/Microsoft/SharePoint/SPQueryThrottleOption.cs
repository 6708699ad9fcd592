// Stand-in for SharePoint Server 2013: how a query is throttled.
namespace Microsoft.SharePoint
{
    public enum SPQueryThrottleOption
    {
        Default = 0,
        Override = 1,
        Strict = 2
    }
}

// Stand-in for SharePoint Server 2013: where a feature is activated.
namespace Microsoft.SharePoint
{
    public enum SPFeatureScope
    {
        ScopeInvalid = 0,
        Farm = 1,
        WebApplication = 2,
        Site = 3,
        Web = 4
    }
}

// Stand-in for SharePoint Server 2013: whether a managed path holds one site collection or many.
namespace Microsoft.SharePoint.Administration
{
    public enum SPPrefixType
    {
        WildcardInclusion = 0,
        ExplicitInclusion = 1
    }
}

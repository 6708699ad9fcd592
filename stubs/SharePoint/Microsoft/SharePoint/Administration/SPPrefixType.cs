// Stand-in for SharePoint Server 2013: the kinds of managed paths.
namespace Microsoft.SharePoint.Administration
{
    public enum SPPrefixType
    {
        WildcardInclusion = 0,
        ExplicitInclusion = 1
    }
}

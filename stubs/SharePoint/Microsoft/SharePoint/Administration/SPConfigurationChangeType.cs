// Stand-in for SharePoint Server 2013: the kinds of configuration changes.
namespace Microsoft.SharePoint.Administration
{
    public enum SPConfigurationChangeType
    {
        Add = 0,
        Update = 1,
        Delete = 2
    }
}

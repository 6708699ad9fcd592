// Stand-in for SharePoint Server 2013: the role of a server in the farm.
namespace Microsoft.SharePoint.Administration
{
    public enum SPServerRole
    {
        Invalid = 0,
        WebFrontEnd = 1,
        Application = 2,
        SingleServer = 3,
        SingleServerFarm = 8
    }
}

// Stand-in for SharePoint Server 2013: the zones of a web application's alternate URLs.
namespace Microsoft.SharePoint.Administration
{
    public enum SPUrlZone
    {
        Default = 0,
        Intranet = 1,
        Internet = 2,
        Custom = 3,
        Extranet = 4
    }
}

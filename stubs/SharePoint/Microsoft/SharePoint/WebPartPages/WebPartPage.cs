// Stand-in for SharePoint Server 2013: the base of pages that hold web part zones.
using System.Web.UI;

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>A page with web parts; its parts are the controls of its WebPartManager's zones.</summary>
    public class WebPartPage : Page
    {
    }
}

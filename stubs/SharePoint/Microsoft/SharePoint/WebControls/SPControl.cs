// Stand-in for SharePoint Server 2013: the base of SharePoint web controls.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class SPControl : Control
    {
    }
}

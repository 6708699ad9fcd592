// Stand-in for SharePoint Server 2013: the base of SharePoint web controls (context site and web).
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class SPControl : Control
    {
        public static SPWeb GetContextWeb(HttpContext context)
        {
            SPContext current = SPContext.GetContext(context);
            return current == null ? null : current.Web;
        }

        public static SPSite GetContextSite(HttpContext context)
        {
            SPContext current = SPContext.GetContext(context);
            return current == null ? null : current.Site;
        }
    }
}

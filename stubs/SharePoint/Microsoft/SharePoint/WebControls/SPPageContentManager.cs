// Stand-in for SharePoint Server 2013: script registration of SharePoint's pages (over the page's ClientScript).
using System;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public static class SPPageContentManager
    {
        public static bool IsClientScriptBlockRegistered(Page page, Type type, string key)
        {
            return page.ClientScript.IsClientScriptBlockRegistered(type, key);
        }

        public static void RegisterClientScriptBlock(Page page, Type type, string key, string script)
        {
            page.ClientScript.RegisterClientScriptBlock(type, key, script, true);
        }

        public static bool IsStartupScriptRegistered(Page page, Type type, string key)
        {
            return page.ClientScript.IsStartupScriptRegistered(type, key);
        }

        public static void RegisterStartupScript(Page page, Type type, string key, string script)
        {
            page.ClientScript.RegisterStartupScript(type, key, script, true);
        }
    }
}

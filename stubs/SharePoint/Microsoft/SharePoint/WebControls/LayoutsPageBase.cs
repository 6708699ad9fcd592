// Stand-in for SharePoint Server 2013: the base of application pages under _layouts; checks the rights the page requires.
using System;

namespace Microsoft.SharePoint.WebControls
{
    public class LayoutsPageBase : UnsecuredLayoutsPageBase
    {
        /// <summary>The rights the current user needs on the web (by default: to browse it).</summary>
        protected virtual SPBasePermissions RightsRequired
        {
            get { return SPBasePermissions.Open | SPBasePermissions.ViewPages; }
        }

        protected override void OnLoadComplete(EventArgs e)
        {
            this.CheckRights();
            base.OnLoadComplete(e);
        }

        /// <summary>Access denied unless the user has the rights on the web (and is a site collection administrator when required).</summary>
        protected virtual void CheckRights()
        {
            SPWeb web = this.Web;
            if (web == null)
            {
                return;
            }

            bool allowed = web.DoesUserHavePermissions(this.RightsRequired);
            if (allowed && this.RequireSiteAdministrator)
            {
                allowed = web.DoesUserHavePermissions(SPBasePermissions.FullMask) || web.CurrentUser.IsSiteAdmin;
            }

            if (!allowed)
            {
                Utilities.SPUtility.HandleAccessDenied(new UnauthorizedAccessException());
            }
        }
    }
}

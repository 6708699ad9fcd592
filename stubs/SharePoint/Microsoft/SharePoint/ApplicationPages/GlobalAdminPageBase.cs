// Stand-in for SharePoint Server 2013: the base of Central Administration pages; only farm administrators may open them.
using System;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.ApplicationPages
{
    public class GlobalAdminPageBase : UnsecuredLayoutsPageBase
    {
        protected override void OnLoad(EventArgs e)
        {
            SPFarm farm = SPFarm.Local;
            if (farm == null || !farm.CurrentUserIsAdministrator())
            {
                Microsoft.SharePoint.Utilities.SPUtility.HandleAccessDenied(new UnauthorizedAccessException());
            }

            base.OnLoad(e);
        }
    }
}

// Stand-in for SharePoint Server 2013: the base of application pages under _layouts that check no rights.
using System;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class UnsecuredLayoutsPageBase : Page
    {
        /// <summary>The web of the request (SPContext).</summary>
        public SPWeb Web
        {
            get { return SPContext.Current == null ? null : SPContext.Current.Web; }
        }

        public SPSite Site
        {
            get { return SPContext.Current == null ? null : SPContext.Current.Site; }
        }

        /// <summary>Where Cancel goes: the Source parameter, else the web.</summary>
        public virtual string PageToRedirectOnCancel
        {
            get
            {
                string source = this.Request.QueryString["Source"];
                return !string.IsNullOrEmpty(source) ? source : this.Web == null ? "/" : this.Web.ServerRelativeUrl;
            }
        }

        protected virtual bool AllowAnonymousAccess
        {
            get { return false; }
        }

        protected virtual bool RequireSiteAdministrator
        {
            get { return false; }
        }

        /// <summary>Anonymous users are sent to the access denied page unless the page allows them.</summary>
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            if (!this.AllowAnonymousAccess && (this.User == null || this.User.Identity == null || !this.User.Identity.IsAuthenticated) && StandIn.Principals.CurrentLoginName != StandIn.Principals.SystemAccountLogin)
            {
                Utilities.SPUtility.HandleAccessDenied(new UnauthorizedAccessException());
            }
        }
    }
}

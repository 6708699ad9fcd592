/*
 * Gives layouts pages the same referrer tracking. Init makes sure the platform is initialized, the
 * first non-postback Load saves the referring URL in view state, and cancel redirects return there
 * or to the current web's server-relative URL.
 */
namespace AldaTec.Platform.ApplicationPages
{
    using Microsoft.SharePoint.WebControls;
    using System;

    public abstract class BRIRERELLayoutsPageBase : LayoutsPageBase
    {
        #region Ctor

        protected BRIRERELLayoutsPageBase()
        {
            Init += new EventHandler(Page_Init);
            Load += new EventHandler(Page_Load);
        }

        #endregion

        #region Public properties

        public override string PageToRedirectOnCancel
        {
            get
            {
                // The value stored by Page_Load survives postbacks; an empty or missing entry
                // falls back to the current web.
                string url = (string)ViewState["Referrer"];
                if (string.IsNullOrEmpty(url))
                {
                    url = Microsoft.SharePoint.SPContext.Current.Web.ServerRelativeUrl;
                }
                
                return url;
            }
        }

        #endregion

        #region Protected methods

        protected void RedirectToReferrer()
        {
            // The one-argument Response.Redirect ends the current response, so code after this
            // call in a handler does not run.
            Page.Response.Redirect(PageToRedirectOnCancel);
        }

        #endregion

        #region Private methods

        private void Page_Init(object sender, EventArgs e)
        {
            if (!BRIRERELPlatformApplication.IsPlatformInitialized)
            {
                BRIRERELPlatformApplication.InitializePlatform();
            }
        }

        private void Page_Load(object sender, EventArgs e)
        {
            this.EnsureChildControls();

            if (!Page.IsPostBack)
            {
                Uri uri = Page.Request.UrlReferrer;
                if (uri != null)
                {
                    ViewState["Referrer"] = uri.ToString();
                }
            }
        }

        #endregion
    }
}

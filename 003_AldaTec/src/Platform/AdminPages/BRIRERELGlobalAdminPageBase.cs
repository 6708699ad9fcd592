/*
 * Gives central-administration pages a shared setup. The constructor subscribes handlers so that
 * Init makes sure the platform is initialized, and the first non-postback Load records the
 * referring URL in view state. PageToRedirectOnCancel and RedirectToReferrer then send the user
 * back to that URL, or to the current web when none was captured.
 */
namespace AldaTec.Platform.AdminPages
{
    using System;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.ApplicationPages;

    public class BRIRERELGlobalAdminPageBase : GlobalAdminPageBase
    {
        #region ctor

        protected BRIRERELGlobalAdminPageBase()
        {
            this.Init += new EventHandler(PageInit);
            this.Load += new EventHandler(PageLoad);
        }

        #endregion

        #region Private methods

        private void PageInit(object sender, EventArgs e)
        {
            if (!BRIRERELPlatformApplication.IsPlatformInitialized)
            {
                BRIRERELPlatformApplication.InitializePlatform();
            }
        }

        private void PageLoad(object sender, EventArgs e)
        {
            EnsureChildControls();

            // Only the first GET records the referrer, because on a postback the referrer is this
            // page itself; view state carries the original value across later postbacks.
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

        #region Public properties

        public override string PageToRedirectOnCancel
        {
            get
            {
                string url = (string)ViewState["Referrer"];
                if (string.IsNullOrEmpty(url))
                {
                    url = SPContext.Current.Web.ServerRelativeUrl;
                }

                return url;
            }
        }

        #endregion

        #region Protected methods

        protected void RedirectToReferrer()
        {
            Page.Response.Redirect(PageToRedirectOnCancel);
        }

        #endregion
    }
}

/*
 * Admin page showing license information, with a reset button that reloads the license from its
 * store. The button's click handler is wired in Load. In PreRender the button is hidden when the
 * license status is Valid; PreRender runs after any click on the same request.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using AldaTec.Diagnostics;
using AldaTec.Licensing;

namespace AldaTec.Platform.WebPages
{
    public class LicenseInfoPage : AdminPages.BRIRERELGlobalAdminPageBase
    {
        private static readonly ILog Logger = LogManager.GetLogger("LicenseInfoPage");

        protected Button resetButton;

        public LicenseInfoPage()
        {
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.Load += new EventHandler(Page_Load);
            this.PreRender += new EventHandler(Page_PreRender);
        }

        private void Page_Load(object sender, EventArgs e)
        {
            resetButton.Click += new EventHandler(resetButton_Click);
        }

        private void Page_PreRender(object sender, EventArgs e)
        {
            BRIRERELLicense license = BRIRERELPlatformApplication.License;

            resetButton.Visible = license.GetStatus() != LicenseStatus.Valid;
        }

        private void resetButton_Click(object sender, EventArgs e)
        {
            try
            {
                // A LicenseException from the reload is logged and not shown on the page.
                BRIRERELLicense.ReloadLicense();
            }
            catch (LicenseException le)
            {
                Logger.Error(le.Message, le);
            }
        }
    }
}

/*
 * Master page shared by the dialogs. It shows the product version and license status and a message
 * area with an icon, and it can include a custom script named in the settings. Pages reach it
 * through DialogPage.DialogMaster and call the Set...Message methods; each one picks an icon and
 * replaces the message text. Licensing fills the message area only if it is still empty when
 * PageLoad runs, so a message set earlier in the request is kept. A message set after PageLoad
 * replaces the license notice.
 */
namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using AldaTec.Diagnostics;
    using AldaTec.Platform;

    public class DialogMasterPage : MasterPage
    {
        protected Image MessageIcon;
        protected Literal MessageText;
        protected Literal ProductVersionLiteral;
        protected Literal LicenseLiteral;

        private readonly ILog logger = LogManager.GetLogger();

        protected DialogMasterPage()
        {
            this.Init += this.PageInit;
            this.Load += this.PageLoad;
        }

        private void PageInit(object sender, EventArgs e)
        {
            // The application is initialized on the first dialog request that finds it
            // uninitialized; once IsInitialized is set, this is skipped.
            if (!CopyMoveApplication.IsInitialized)
            {
                CopyMoveApplication.Initialize();
            }
        }

        private void PageLoad(object sender, EventArgs e)
        {
            // Licensing runs first, so its error or warning can fill an empty message area before
            // the blank-icon check below.
            this.LoadLicensing();

            // With no message at all, a blank image replaces the icon so that no status symbol
            // shows.
            if (string.IsNullOrEmpty(this.MessageText.Text))
            {
                this.MessageIcon.ImageUrl = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/blank.gif");
            }

            var customJSUrl = CopyMoveApplication.Settings.CustomJSUrl;
            // The include is registered under a fixed key, so the script is added at most once per
            // page.
            if (!string.IsNullOrEmpty(customJSUrl) && !this.Page.ClientScript.IsClientScriptIncludeRegistered("CopyMove_CustomJSUrl"))
            {
                try
                {
                    // A leading "~" marks a token URL that BRIRERELUrl expands; a malformed URL is only
                    // logged, so the dialog still renders without the script.
                    if (customJSUrl.StartsWith("~"))
                    {
                        customJSUrl = new BRIRERELUrl(customJSUrl).ToString();
                    }

                    this.Page.ClientScript.RegisterClientScriptInclude("CopyMove_CustomJSUrl", customJSUrl);
                }
                catch (UriFormatException ex)
                {
                    string message = string.Format("Invalid format of the custom JS URL '{0}'", customJSUrl);
                    this.logger.Warn(message, ex);
                }
            }
        }

        protected internal Button CancelButton;

        internal void SetSuccessMessage(string message)
        {
            this.SetMessage(message, "Success32.png");
        }

        internal void SetInformationMessage(string message)
        {
            this.SetMessage(message, "Info32.png");
        }

        internal void SetErrorMessage(string message)
        {
            this.SetMessage(message, "Error32.png");
        }

        internal void SetWarningMessage(string message)
        {
            this.SetMessage(message, "Warn32.png");
        }

        private void LoadLicensing()
        {
            // Gives "{Title} - V{Version}"; this same text also starts the license error and
            // warning messages.
            this.ProductVersionLiteral.Text = string.Format("{0} - V{1}", CopyMoveInfo.Title, CopyMoveInfo.Version);
            
            string licenseScope, licenseType, licenseLevel;
            CopyMoveApplication.LookupLicenseStatus(out licenseScope, out licenseType, out licenseLevel);

            // A non-empty scope is treated as a license error, shown in red in the license area.
            // Otherwise a non-empty type is shown as a warning of the form "level - type". With
            // neither, only the level is shown, and no message is set.
            if (!string.IsNullOrEmpty(licenseScope))
            {
                string licenseError = Resources.Get("LicenseError_Title") + "! " + licenseScope;

                // license error
                this.LicenseLiteral.Text = "<span style=\"color:red\">";
                this.LicenseLiteral.Text += licenseError;
                this.LicenseLiteral.Text += "</span>";

                // The license message is only set when the area is still empty, so it never
                // replaces a page's own message.
                if (string.IsNullOrEmpty(this.MessageText.Text))
                {
                    this.SetErrorMessage(this.ProductVersionLiteral.Text + "<br/>" + licenseError);
                }
            }
            else if (!string.IsNullOrEmpty(licenseType))
            {
                this.LicenseLiteral.Text = licenseLevel + " - " + licenseType;

                if (string.IsNullOrEmpty(this.MessageText.Text))
                {
                    this.SetWarningMessage(this.ProductVersionLiteral.Text + "<br/>" + this.LicenseLiteral.Text);
                }
            }
            else
            {
                this.LicenseLiteral.Text = licenseLevel;
            }
        }

        private void SetMessage(string message, string imageName)
        {
            // Icons are looked up by file name under the layouts images folder. The text goes into
            // a Literal, so callers can pass markup such as the <br/> they use between title and
            // detail.
            this.MessageIcon.ImageUrl = BRIRERELUrl.GetServerRelativeUrl("/~layouts/images/brirerel/" + imageName);
            this.MessageText.Text = message;
        }
    }
}

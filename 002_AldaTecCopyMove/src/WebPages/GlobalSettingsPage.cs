using System;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using AldaTec.Platform.WebPages;
using AldaTec.CopyMove.Configuration;

namespace AldaTec.CopyMove.WebPages
{
    public class GlobalSettingsPage : BRIRERELGlobalAdminPageBase
    {
        protected InputFormTextBox siteCollectionUrls;
        protected InputFormTextBox compatibleLists;
        protected CheckBox allowUserSites;
        protected InputFormTextBox maxTransactionItemCount;
        protected InputFormTextBox maxTransactionSize;
        protected InputFormTextBox tempFilesLocation;
        protected CheckBox useRecycleBin;
        protected CheckBox optionIncludeVersionHistory;
        protected CheckBox optionIncludeItemPermissions;
        protected CheckBox warningVersionHistoryLoss;
        protected CheckBox warningContentTypeLoss;
        protected Button okButton;

        public GlobalSettingsPage()
        {
        }

        #region Page controls behavior logic

        #region Setup

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // PreRender, not Load, fills the controls, so the Click handler attached in Load runs
            // before any reload.
            Load += Page_Load;
            PreRender += Page_PreRender;
        }

        private void Page_Load(object sender, EventArgs e)
        {
            okButton.Click += OkButton_Click;
        }

        private void Page_PreRender(object sender, EventArgs e)
        {
            // Settings are loaded only on the first GET. On postback the posted control values
            // must survive so SaveSettings can read them.
            if (!Page.IsPostBack)
            {
                ReloadSettings();
            }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                SaveSettings();

                // Central Administration operations page. Redirect only follows a successful save.
                Response.Redirect("/_admin/operations.aspx");
            }
        }
        #endregion

        #region Page content
        private void ReloadSettings()
        {
            GlobalSettings settings = GlobalSettings.Load();

            // Populate the list of site collection URLs
            if (siteCollectionUrls != null)
            {
                // Each entry ends with a newline, which is the separator SaveSettings splits on.
                foreach (Platform.Configuration.ConfigurationString siteUrl in settings.SiteUrls)
                {
                    ((TextBox)siteCollectionUrls).Text = ((TextBox)siteCollectionUrls).Text + siteUrl.Value + Environment.NewLine;
                }
            }

            // Populate the list of compatible lists
            if (compatibleLists != null)
            {
                foreach (Platform.Configuration.ConfigurationString list in settings.CompatibleLists)
                {
                    ((TextBox)compatibleLists).Text = ((TextBox)compatibleLists).Text + list.Value + Environment.NewLine;
                }
            }

            if (allowUserSites != null)
            {
                allowUserSites.Checked = settings.AllowUserSites;
            }

            // Check if default version history should be inlcuded when copying
            if (optionIncludeVersionHistory != null)
            {
                optionIncludeVersionHistory.Checked = settings.IncludeVersionHistoryByDefault;
            }

            // Check if default copy options should be set at item level
            if (optionIncludeItemPermissions != null)
            {
                optionIncludeItemPermissions.Checked = settings.IncludeItemPermissionsByDefault;
            }

            // Check if warning version history is about to be lost during the move
            if (warningVersionHistoryLoss != null)
            {
                warningVersionHistoryLoss.Checked = settings.WarnOnVersionHistoryLoss;
            }

            // Check if warning content types are about to be lost during the move
            if (warningContentTypeLoss != null)
            {
                warningContentTypeLoss.Checked = settings.WarnOnContentTypeLoss;
            }

            // Check if using recycle bin is set by default in the Copy/Move pages, and get the max items allows per transaction
            if (useRecycleBin != null)
            {
                useRecycleBin.Checked = settings.UseRecycleBin;
            }

            ((TextBox)maxTransactionItemCount).Text = settings.MaxTransactionItemCount.ToString();
            // Get the max size allowed per transaction
            ((TextBox)maxTransactionSize).Text = settings.MaxTransactionSize.ToString();

            // Get the location where the CopyMove application stores temporary files
            ((TextBox)tempFilesLocation).Text = settings.TemporaryFilesLocation;
        }

        private void SaveSettings()
        {
            // The stored settings are loaded first, so any setting whose control is absent keeps
            // its saved value.
            GlobalSettings settings = GlobalSettings.Load();

            // Populate the list of site collection URLs
            if (siteCollectionUrls != null)
            {
                // The list is cleared before refilling, so lines removed from the text box are
                // removed from the settings.
                settings.SiteUrls.Clear();
                // Splitting on both CR and LF turns every CRLF into an empty entry. Trimming and
                // the empty check drop these, along with blank lines.
                foreach (string url in ((TextBox)siteCollectionUrls).Text.Split('\r', '\n'))
                {
                    string trimmedUrl = url.Trim();
                    if (trimmedUrl != string.Empty)
                    {
                        settings.SiteUrls.Add(new Platform.Configuration.ConfigurationString(trimmedUrl));
                    }
                }
            }

            // Populate the list of compatible lists
            if (compatibleLists != null)
            {
                settings.CompatibleLists.Clear();
                foreach (string url in ((TextBox)compatibleLists).Text.Split('\r', '\n'))
                {
                    string trimmedUrl = url.Trim();
                    if (trimmedUrl != string.Empty)
                    {
                        settings.CompatibleLists.Add(new Platform.Configuration.ConfigurationString(trimmedUrl));
                    }
                }
            }

            if (allowUserSites != null)
            {
                settings.AllowUserSites = allowUserSites.Checked;
            }

            // Check if default version history should be inlcuded when copying
            if (optionIncludeVersionHistory != null)
            {
                settings.IncludeVersionHistoryByDefault = optionIncludeVersionHistory.Checked;
            }

            // Check if default copy options should be set at item level
            if (optionIncludeItemPermissions != null)
            {
                settings.IncludeItemPermissionsByDefault = optionIncludeItemPermissions.Checked;
            }

            // Check if warning version history is about to be lost during the move
            if (warningVersionHistoryLoss != null)
            {
                settings.WarnOnVersionHistoryLoss = warningVersionHistoryLoss.Checked;
            }

            // Check if warning for content types loss
            if (warningContentTypeLoss != null)
            {
                settings.WarnOnContentTypeLoss = warningContentTypeLoss.Checked;
            }

            // Check if using recycle bin is set by default in the Copy/Move pages, and get the max items allows per transaction
            if (useRecycleBin != null)
            {
                settings.UseRecycleBin = useRecycleBin.Checked;
            }

            // The text must parse as an int. Empty, non-numeric or out-of-range input makes
            // int.Parse throw, and because Update runs last, nothing is saved.
            settings.MaxTransactionItemCount = int.Parse(((TextBox)maxTransactionItemCount).Text);
            settings.MaxTransactionSize = int.Parse(((TextBox)maxTransactionSize).Text);

            // Get the location where the CopyMove application stores temporary files
            settings.TemporaryFilesLocation = ((TextBox)tempFilesLocation).Text;

            // Persisting happens only here, after every field has been set.
            settings.Update();
        }
        #endregion

        #endregion
    }
}

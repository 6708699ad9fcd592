/*
 * Backs a farm-wide admin form for the copy and move settings. It loads the farm's settings
 * object, shows its values in the form's controls, and on OK copies the controls back into a
 * freshly loaded settings object and saves it. Init makes sure the application is initialized,
 * Load attaches the two button handlers, and PreRender fills the controls only on the first
 * request. Each optional control is null-checked on both the fill and the save path, so a form
 * without that control leaves its setting as stored. Reset deletes the stored settings, loads them
 * again keeping only the install info, and refills the form.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using AldaTec.Platform;
using AldaTec.Platform.AdminPages;
using AldaTec.Platform.Configuration;

namespace AldaTec.CopyMove.AdminPages
{
    public class FarmSettingsPage : BRIRERELGlobalAdminPageBase
    {
        /// <summary>
        /// Holds the four limit text boxes; it is hidden rather than filled when transaction limits
        /// are off.
        /// </summary>
        protected Microsoft.SharePoint.WebControls.InputFormSection TransactionLimitsSection;
        /// <summary>
        /// Multi-line box: each non-blank line becomes one entry of the settings' site URL list.
        /// </summary>
        protected Microsoft.SharePoint.WebControls.InputFormTextBox SiteUrls;
        /// <summary>
        /// Multi-line box: each non-blank line becomes one entry of the settings' compatible list
        /// values.
        /// </summary>
        protected Microsoft.SharePoint.WebControls.InputFormTextBox CompatibleLists;
        protected Microsoft.SharePoint.WebControls.InputFormTextBox LinksListUrl;
        protected Microsoft.SharePoint.WebControls.InputFormTextBox CustomJSUrl;
        protected Microsoft.SharePoint.WebControls.InputFormTextBox MaxAdminTransactionItemCount;
        protected Microsoft.SharePoint.WebControls.InputFormTextBox MaxAdminTransactionSize;
        protected Microsoft.SharePoint.WebControls.InputFormTextBox MaxTransactionItemCount;
        protected Microsoft.SharePoint.WebControls.InputFormTextBox MaxTransactionSize;
        /// <summary>
        /// Shows the stored location; an empty box or the default path is saved back as null.
        /// </summary>
        protected Microsoft.SharePoint.WebControls.InputFormTextBox TempFilesLocation;
        protected DropDownList CopyPropertiesOption;
        protected DropDownList CopyVersionsOption;
        protected DropDownList CopyPermissionsOption;
        protected DropDownList MovePropertiesOption;
        protected DropDownList MoveVersionsOption;
        protected DropDownList MovePermissionsOption;
        protected CheckBox CopyActionCheckBox;
        protected CheckBox MoveActionCheckBox;
        protected CheckBox ExportActionCheckBox;
        protected CheckBox ImportActionCheckBox;
        protected CheckBox IncludeMySiteCheckBox;
        protected CheckBox IncludeFollowedSitesCheckBox;
        protected CheckBox AllowUserSitesCheckBox;
        protected CheckBox WarningVersionHistoryLoss;
        protected CheckBox WarningContentTypeLoss;
        protected CheckBox WarningMetadataLossCheckBox;
        protected CheckBox UsePermissionLevelsCheckBox;
        protected CheckBox UseRecycleBinCheckBox;
        protected Button ResetButton;
        protected Button OkButton;

        public FarmSettingsPage()
        {
            // Attached in the constructor because the page lifecycle, including Init, starts only
            // after construction.
            Init += PageInit;
            Load += PageLoad;
            PreRender += PagePreRender;
        }

        private void PageInit(object sender, EventArgs e)
        {
            // Skips the call once the application reports itself initialized.
            if (!CopyMoveApplication.IsInitialized)
            {
                CopyMoveApplication.Initialize();
            }
        }

        private void PageLoad(object sender, EventArgs e)
        {
            // Attached on every request, postbacks included, because ASP.NET raises button click
            // events after Load.
            OkButton.Click += OkButtonClick;
            ResetButton.Click += ResetButtonClick;
        }

        private void PagePreRender(object sender, EventArgs e)
        {
            // Controls are filled from storage only on the first request; on postbacks they keep
            // the posted values, and Reset refills them itself.
            if (!Page.IsPostBack)
            {
                var settings = CopyMoveSettings.Load(SPFarm.Local);

                SetControlValues(settings);
            }
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            // If any validator on the form failed, nothing is saved and the page is shown again
            // with its messages.
            if (Page.IsValid)
            {
                UpdateSettingValues();

                // Runs only after UpdateSettingValues has called Update, so the settings are
                // stored before the page is left.
                RedirectToReferrer();
            }
        }

        private void ResetButtonClick(object sender, EventArgs e)
        {
            // The old object is loaded first so its InstallInfo survives the Delete; every other
            // setting takes whatever Load returns once the stored object is gone.
            var oldSettings = CopyMoveSettings.Load(SPFarm.Local);
            oldSettings.Delete();
            var settings = CopyMoveSettings.Load(SPFarm.Local);
            settings.InstallInfo = oldSettings.InstallInfo;
            settings.Update();

            // Refills the form here because PreRender skips filling on postbacks.
            SetControlValues(settings);
        }

        /// <summary>
        /// Optional controls are skipped when null, but the limit boxes, their section and the
        /// temporary location box are used without a check, so they must exist in the form.
        /// </summary>
        private void SetControlValues(CopyMoveSettings settings)
        {
            if (CopyActionCheckBox != null)
            {
                CopyActionCheckBox.Checked = settings.CopyActionEnabled;
            }
            if (MoveActionCheckBox != null)
            {
                MoveActionCheckBox.Checked = settings.MoveActionEnabled;
            }
            if (ExportActionCheckBox != null)
            {
                ExportActionCheckBox.Checked = settings.ExportActionEnabled;
            }
            if (ImportActionCheckBox != null)
            {
                ImportActionCheckBox.Checked = settings.ImportActionEnabled;
            }

            if (CompatibleLists != null)
            {
                // Cleared first, then each value followed by a newline, e.g. values A and B give
                // "A\r\nB\r\n" on Windows; the save path drops the trailing empty line.
                CompatibleLists.Text = "";
                foreach (var list in settings.CompatibleLists)
                {
                    CompatibleLists.Text += list.Value + Environment.NewLine;
                }
            }

            if (SiteUrls != null)
            {
                // Filled the same way as the compatible lists, one URL per line.
                SiteUrls.Text = "";
                foreach (var siteUrl in settings.SiteUrls)
                {
                    SiteUrls.Text += siteUrl.Value + Environment.NewLine;
                }
            }

            if (IncludeMySiteCheckBox != null)
            {
                IncludeMySiteCheckBox.Checked = settings.IncludeMySite;
            }

            if (IncludeFollowedSitesCheckBox != null)
            {
                IncludeFollowedSitesCheckBox.Checked = settings.IncludeFollowedSites;
            }

            if (AllowUserSitesCheckBox != null)
            {
                AllowUserSitesCheckBox.Checked = settings.AllowUserSites;
            }

            if (CopyPropertiesOption != null)
            {
                SetDropDownList(CopyPropertiesOption, settings.CopyPropertiesOptionState);
            }

            if (CopyVersionsOption != null)
            {
                SetDropDownList(CopyVersionsOption, settings.CopyVersionsOptionState);
            }

            if (CopyPermissionsOption != null)
            {
                SetDropDownList(CopyPermissionsOption, settings.CopyPermissionsOptionState);
            }

            if (MovePropertiesOption != null)
            {
                SetDropDownList(MovePropertiesOption, settings.MovePropertiesOptionState);
            }

            if (MoveVersionsOption != null)
            {
                SetDropDownList(MoveVersionsOption, settings.MoveVersionsOptionState);
            }

            if (MovePermissionsOption != null)
            {
                SetDropDownList(MovePermissionsOption, settings.MovePermissionsOptionState);
            }

            if (WarningVersionHistoryLoss != null)
            {
                WarningVersionHistoryLoss.Checked = settings.WarnOnVersionHistoryLoss;
            }

            if (WarningContentTypeLoss != null)
            {
                WarningContentTypeLoss.Checked = settings.WarnOnContentTypeLoss;
            }

            if (WarningMetadataLossCheckBox != null)
            {
                WarningMetadataLossCheckBox.Checked = settings.WarnOnMetaDataLoss;
            }

            if (UsePermissionLevelsCheckBox != null)
            {
                UsePermissionLevelsCheckBox.Checked = settings.UsePermissionLevels;
            }

            if (UseRecycleBinCheckBox != null)
            {
                UseRecycleBinCheckBox.Checked = settings.UseRecycleBin;
            }

            if (LinksListUrl != null)
            {
                LinksListUrl.Text = settings.LinksListUrl;
            }

            if (CustomJSUrl != null)
            {
                CustomJSUrl.Text = settings.CustomJSUrl;
            }

            // When limits are off the section is hidden and its boxes stay empty; the save path
            // skips them in that case too, so the empty boxes are never parsed.
            if (settings.TransactionLimitsEnabled)
            {
                MaxAdminTransactionItemCount.Text = settings.MaxAdminTransactionItemCount.ToString(CultureInfo.InvariantCulture);
                MaxAdminTransactionSize.Text = settings.MaxAdminTransactionSize.ToString(CultureInfo.InvariantCulture);
                MaxTransactionItemCount.Text = settings.MaxTransactionItemCount.ToString(CultureInfo.InvariantCulture);
                MaxTransactionSize.Text = settings.MaxTransactionSize.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                TransactionLimitsSection.Visible = false;
            }

            // Filled unconditionally; the save path turns an empty box or the default path back
            // into null.
            TempFilesLocation.Text = settings.TemporaryFilesLocation;
        }

        /// <summary>
        /// Rebuilds the list with the four state names in fixed order; each item's value is the
        /// name, and its text is the resource keyed "CopyMoveOptionState_" plus that name, e.g.
        /// "CopyMoveOptionState_Disabled". The item whose value equals selected.ToString() is
        /// marked selected, so a state outside these four leaves no item selected.
        /// </summary>
        private static void SetDropDownList(ListControl list, CopyMoveOptionState selected)
        {
            // Cleared so a second fill, such as after Reset, doesn't add duplicate items.
            list.Items.Clear();

            var values = new[] { "Unchecked", "Checked", "Disabled", "Hidden" };
            foreach (var value in values)
            {
                var item = new ListItem(Resources.GetString("CopyMoveOptionState_" + value), value)
                {
                    Selected = value == selected.ToString()
                };
                list.Items.Add(item);
            }
        }

        /// <summary>
        /// Loads the stored settings again instead of reusing the shown ones, so settings without a
        /// control on the form keep their stored values; nothing is written until Update at the
        /// end.
        /// </summary>
        private void UpdateSettingValues()
        {
            var settings = CopyMoveSettings.Load(SPFarm.Local);

            if (CopyActionCheckBox != null)
            {
                settings.CopyActionEnabled = CopyActionCheckBox.Checked;
            }
            if (MoveActionCheckBox != null)
            {
                settings.MoveActionEnabled = MoveActionCheckBox.Checked;
            }
            if (ExportActionCheckBox != null)
            {
                settings.ExportActionEnabled = ExportActionCheckBox.Checked;
            }
            if (ImportActionCheckBox != null)
            {
                settings.ImportActionEnabled = ImportActionCheckBox.Checked;
            }

            if (CompatibleLists != null)
            {
                // The stored list is replaced entirely by what the box holds.
                settings.CompatibleLists.Clear();
                // Splitting on both CR and LF leaves an empty piece between them at each CRLF
                // break; trimming and skipping empty pieces removes those, blank lines and
                // surrounding spaces, e.g. " A\r\n\r\nB " yields A and B. Duplicate lines are
                // kept.
                var values = CompatibleLists.Text.Split(new[] { '\r', '\n' });
                foreach (var value in values)
                {
                    var trimmedValue = value.Trim();
                    if (trimmedValue != "")
                    {
                        settings.CompatibleLists.Add(new ConfigurationString(trimmedValue));
                    }
                }
            }

            if (SiteUrls != null)
            {
                // Same line parsing as the compatible lists above.
                settings.SiteUrls.Clear();
                var values = SiteUrls.Text.Split(new[] { '\r', '\n' });
                foreach (var value in values)
                {
                    var trimmedValue = value.Trim();
                    if (trimmedValue != "")
                    {
                        settings.SiteUrls.Add(new ConfigurationString(trimmedValue));
                    }
                }
            }

            if (IncludeMySiteCheckBox != null)
            {
                settings.IncludeMySite = IncludeMySiteCheckBox.Checked;
            }

            if (IncludeFollowedSitesCheckBox != null)
            {
                settings.IncludeFollowedSites = IncludeFollowedSitesCheckBox.Checked;
            }

            if (AllowUserSitesCheckBox != null)
            {
                settings.AllowUserSites = AllowUserSitesCheckBox.Checked;
            }

            if (CopyPropertiesOption != null)
            {
                // SelectedValue is one of the state names SetDropDownList wrote, which Enum.Parse
                // maps back to the enum value; a value that is not an enum name makes Enum.Parse
                // throw.
                settings.CopyPropertiesOptionState = (CopyMoveOptionState)Enum.Parse(typeof(CopyMoveOptionState), CopyPropertiesOption.SelectedValue);
            }

            if (CopyVersionsOption != null)
            {
                settings.CopyVersionsOptionState = (CopyMoveOptionState)Enum.Parse(typeof(CopyMoveOptionState), CopyVersionsOption.SelectedValue);
            }

            if (CopyPermissionsOption != null)
            {
                settings.CopyPermissionsOptionState = (CopyMoveOptionState)Enum.Parse(typeof(CopyMoveOptionState), CopyPermissionsOption.SelectedValue);
            }

            if (MovePropertiesOption != null)
            {
                settings.MovePropertiesOptionState = (CopyMoveOptionState)Enum.Parse(typeof(CopyMoveOptionState), MovePropertiesOption.SelectedValue);
            }

            if (MoveVersionsOption != null)
            {
                settings.MoveVersionsOptionState = (CopyMoveOptionState)Enum.Parse(typeof(CopyMoveOptionState), MoveVersionsOption.SelectedValue);
            }

            if (MovePermissionsOption != null)
            {
                settings.MovePermissionsOptionState = (CopyMoveOptionState)Enum.Parse(typeof(CopyMoveOptionState), MovePermissionsOption.SelectedValue);
            }

            if (WarningVersionHistoryLoss != null)
            {
                settings.WarnOnVersionHistoryLoss = WarningVersionHistoryLoss.Checked;
            }

            if (WarningContentTypeLoss != null)
            {
                settings.WarnOnContentTypeLoss = WarningContentTypeLoss.Checked;
            }

            if (WarningMetadataLossCheckBox != null)
            {
                settings.WarnOnMetaDataLoss = WarningMetadataLossCheckBox.Checked;
            }

            if (UsePermissionLevelsCheckBox != null)
            {
                settings.UsePermissionLevels = UsePermissionLevelsCheckBox.Checked;
            }

            if (UseRecycleBinCheckBox != null)
            {
                settings.UseRecycleBin = UseRecycleBinCheckBox.Checked;
            }

            if (LinksListUrl != null)
            {
                // An empty box is stored as null rather than an empty string; the links cleanup
                // job treats either as no links list.
                settings.LinksListUrl = !String.IsNullOrEmpty(LinksListUrl.Text) ? LinksListUrl.Text : null;
            }

            if (CustomJSUrl != null)
            {
                // Stored as null when empty, the same as the links list URL.
                settings.CustomJSUrl = !String.IsNullOrEmpty(CustomJSUrl.Text) ? CustomJSUrl.Text : null;
            }

            // Int32.Parse throws FormatException on empty or non-numeric text and
            // OverflowException on values beyond Int32 range; because Update comes last, such a
            // throw leaves the stored settings unchanged.
            if (settings.TransactionLimitsEnabled)
            {
                settings.MaxAdminTransactionItemCount = Int32.Parse(MaxAdminTransactionItemCount.Text);
                settings.MaxAdminTransactionSize = Int32.Parse(MaxAdminTransactionSize.Text);
                settings.MaxTransactionItemCount = Int32.Parse(MaxTransactionItemCount.Text);
                settings.MaxTransactionSize = Int32.Parse(MaxTransactionSize.Text);
            }

            // A null location means the default is used. Typing the default path, the expanded
            // diagnostics log folder plus "AldaTec" compared without case, is also stored as null,
            // so it keeps following later changes to the log location.
            if (String.IsNullOrEmpty(TempFilesLocation.Text))
            {
                settings.TemporaryFilesLocation = null;
            }
            else if (Path.Combine(Environment.ExpandEnvironmentVariables(SPDiagnosticsService.Local.LogLocation), "AldaTec").Equals(TempFilesLocation.Text, StringComparison.OrdinalIgnoreCase))
            {
                settings.TemporaryFilesLocation = null;
            }
            else
            {
                settings.TemporaryFilesLocation = TempFilesLocation.Text;
            }

            // The single write of all changes made above.
            settings.Update();
        }
    }
}

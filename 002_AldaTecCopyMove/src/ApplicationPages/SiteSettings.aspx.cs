/*
 * Lets a site administrator view and change the copy/move settings stored for the current site
 * collection, or drop them so the site falls back to the settings returned by the parameterless
 * load. On the first request, PreRender loads the site's CopyMoveSettings, copies each value into
 * its control, and enables the editable controls according to the override box. Postbacks leave
 * the posted values in place. Ticking or clearing the override box posts back and only changes
 * which controls are enabled. OK writes the control values into freshly loaded settings and saves
 * them when the override box is ticked; otherwise it deletes the site's settings. Either way it
 * then returns to the referring page.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AldaTec.Platform.ApplicationPages;
using AldaTec.Platform.Configuration;

namespace AldaTec.CopyMove.ApplicationPages
{  
    public class SiteSettingsPage : BRIRERELLayoutsPageBase
    {
        /// <summary>
        /// Controls declared in the page markup and bound by name. Any of them may be absent, so
        /// every read and write below checks for null, and a missing control leaves its setting
        /// untouched.
        /// </summary>
        protected InputFormTextBox SiteUrls;
        protected InputFormTextBox CompatibleLists;
        protected InputFormTextBox CustomJSUrl;
        protected DropDownList CopyPropertiesOption;
        protected DropDownList CopyVersionsOption;
        protected DropDownList CopyPermissionsOption;
        protected DropDownList MovePropertiesOption;
        protected DropDownList MoveVersionsOption;
        protected DropDownList MovePermissionsOption;
        protected CheckBox OverrideCheckBox;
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
        protected Button OkButton;

        /// <summary>
        /// Need to be a site admin to view this page.
        /// </summary>
        protected override bool RequireSiteAdministrator { get { return true; } }

        /// <summary>
        /// Handlers attached in the constructor run on every request: Init prepares the
        /// application, Load wires control events, and PreRender fills the form on first display.
        /// </summary>
        public SiteSettingsPage()
        {
            this.Init += new EventHandler(PageInit);
            this.Load += new EventHandler(PageLoad);
            this.PreRender += new EventHandler(PagePreRender);
        }

        #region Event Handlers

        private void PageInit(object sender, EventArgs e)
        {
            // Ensures the application is initialized before settings are loaded in PreRender or
            // saved on OK; an application already initialized is left alone.
            if (!CopyMoveApplication.IsInitialized)
            {
                CopyMoveApplication.Initialize();
            }
        }

        private void PageLoad(object sender, EventArgs e)
        {
            // Wiring in Load is early enough because ASP.NET raises postback events such as Click
            // and CheckedChanged after Load. AutoPostBack makes the override box submit the form
            // as soon as it changes, so the enabled state follows it without pressing OK.
            OkButton.Click += new EventHandler(OkButtonClick);
            OverrideCheckBox.AutoPostBack = true;
            OverrideCheckBox.CheckedChanged += new EventHandler(OverrideGlobalSettings_CheckedChanged);
        }

        private void PagePreRender(object sender, EventArgs e)
        {
            // Only the first request fills the form. On postbacks the controls keep what the user
            // entered, and reloading here would discard unsaved edits.
            if (!Page.IsPostBack)
            {
                var settings = CopyMoveSettings.Load(SPContext.Current.Site);
                // SetUIFromSettings ticks the override box from settings.Inherited, and SetEnabled
                // gets the same flag, so the box and the enabled state agree after first display.
                this.SetUIFromSettings(settings);
                // The override fields are editable only when the override box is ticked.
                this.SetEnabled(settings.Inherited);
            }
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            // Page.IsValid reflects the validators run for the OK postback; if any fails, nothing
            // is saved and the page is shown again.
            if (Page.IsValid)
            {
                CopyMoveSettings settings;
                this.SaveSettings(out settings);
                this.RedirectToReferrer();
            }
        }

        /// <summary>
        /// Raised on the postback caused by the override box; only the enabled state changes, and
        /// every posted value stays as entered.
        /// </summary>
        void OverrideGlobalSettings_CheckedChanged(object sender, EventArgs e)
        {
            this.SetEnabled(OverrideCheckBox.Checked);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Copies each setting into its control. List-valued settings are written one entry per
        /// line, each followed by Environment.NewLine: entries Docs and Pages give Docs, newline,
        /// Pages, newline. SaveToSettings splits that text back into entries.
        /// </summary>
        private void SetUIFromSettings(CopyMoveSettings settings)
        {
            // Now, update the fields
            if (OverrideCheckBox != null)
            {
                OverrideCheckBox.Checked = settings.Inherited;
            }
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
                // Cleared first because the loop appends; otherwise a second call would show every
                // entry twice.
                CompatibleLists.Text = string.Empty;
                foreach (ConfigurationString name in (ConfigurationElementCollection<ConfigurationString>)settings.CompatibleLists)
                {
                    CompatibleLists.Text += name.Value + System.Environment.NewLine;
                }
            }

            if (SiteUrls != null)
            {
                SiteUrls.Text = string.Empty;
                foreach (ConfigurationString siteUrl in (ConfigurationElementCollection<ConfigurationString>)settings.SiteUrls)
                {
                    SiteUrls.Text += siteUrl.Value + System.Environment.NewLine;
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
                SetCopyMoveOption(CopyPropertiesOption, settings.CopyPropertiesOptionState);
            }
            if (CopyVersionsOption != null)
            {
                SetCopyMoveOption(CopyVersionsOption, settings.CopyVersionsOptionState);
            }
            if (CopyPermissionsOption != null)
            {
                SetCopyMoveOption(CopyPermissionsOption, settings.CopyPermissionsOptionState);
            }
            if (MovePropertiesOption != null)
            {
                SetCopyMoveOption(MovePropertiesOption, settings.MovePropertiesOptionState);
            }
            if (MoveVersionsOption != null)
            {
                SetCopyMoveOption(MoveVersionsOption, settings.MoveVersionsOptionState);
            }
            if (MovePermissionsOption != null)
            {
                SetCopyMoveOption(MovePermissionsOption, settings.MovePermissionsOptionState);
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

            if (CustomJSUrl != null)
            {
                CustomJSUrl.Text = settings.CustomJSUrl;
            }
        }

        /// <summary>
        /// Rebuilds the drop-down with the four states in fixed order. Each item's value is the
        /// state name, which SaveToSettings parses back with Enum.Parse, so these strings must
        /// match CopyMoveOptionState member names; the display text comes from resources keyed
        /// CopyMoveOptionState_ plus the name. Example: value Disabled marks only the third item
        /// selected, and SelectedValue later yields "Disabled". A value whose name is none of the
        /// four leaves no item marked selected.
        /// </summary>
        static void SetCopyMoveOption(DropDownList option, CopyMoveOptionState value)
        {
            // Clearing keeps repeated calls from adding a second set of items.
            option.Items.Clear();
            string[] sortedStates = { "Unchecked", "Checked", "Disabled", "Hidden" };
            foreach (string state in sortedStates)
            {
                ListItem li = new ListItem(Resources.Get("CopyMoveOptionState_" + state), state);
                // Set the current state
                li.Selected = state == value.ToString();
                option.Items.Add(li);
            }
        }

        
        /// <summary>
        /// Turns every editable setting control on or off together. The override box is not in this
        /// list, so it stays usable for switching editing back on.
        /// </summary>
        private void SetEnabled(bool value)
        {
            if (this.CopyActionCheckBox != null)
            {
                this.CopyActionCheckBox.Enabled = value;
            }
            if (this.MoveActionCheckBox != null)
            {
                this.MoveActionCheckBox.Enabled = value;
            }
            if (this.ExportActionCheckBox != null)
            {
                this.ExportActionCheckBox.Enabled = value;
            }
            if (this.ImportActionCheckBox != null)
            {
                this.ImportActionCheckBox.Enabled = value;
            }
            if (this.SiteUrls != null)
            {
                this.SiteUrls.ReadOnly = !value;
                this.SiteUrls.Enabled = value;
            }
            if (this.CompatibleLists != null)
            {
                this.CompatibleLists.ReadOnly = !value;
                this.CompatibleLists.Enabled = value;
            }
            if (this.IncludeMySiteCheckBox != null)
            {
                this.IncludeMySiteCheckBox.Enabled = value;
            }
            if (this.IncludeFollowedSitesCheckBox != null)
            {
                this.IncludeFollowedSitesCheckBox.Enabled = value;
            }
            if (this.AllowUserSitesCheckBox != null)
            {
                this.AllowUserSitesCheckBox.Enabled = value;
            }
            if (this.CopyPropertiesOption != null)
            {
                this.CopyPropertiesOption.Enabled = value;
            }
            if (this.CopyVersionsOption != null)
            {
                this.CopyVersionsOption.Enabled = value;
            }
            if (this.CopyPermissionsOption != null)
            {
                this.CopyPermissionsOption.Enabled = value;
            }
            if (this.MovePropertiesOption != null)
            {
                this.MovePropertiesOption.Enabled = value;
            }
            if (this.MoveVersionsOption != null)
            {
                this.MoveVersionsOption.Enabled = value;
            }
            if (this.MovePermissionsOption != null)
            {
                this.MovePermissionsOption.Enabled = value;
            }
            if (this.WarningVersionHistoryLoss != null)
            {
                this.WarningVersionHistoryLoss.Enabled = value;
            }
            if (this.WarningContentTypeLoss != null)
            {
                this.WarningContentTypeLoss.Enabled = value;
            }
            if (this.WarningMetadataLossCheckBox != null)
            {
                this.WarningMetadataLossCheckBox.Enabled = value;
            }
            if (this.UsePermissionLevelsCheckBox != null)
            {
                this.UsePermissionLevelsCheckBox.Enabled = value;
            }
            if (this.UseRecycleBinCheckBox != null)
            {
                this.UseRecycleBinCheckBox.Enabled = value;
            }
            if (this.CustomJSUrl != null)
            {
                this.CustomJSUrl.Enabled = value;
            }
        }

        /// <summary>
        /// Loads the stored settings for the current site again, because the object PreRender
        /// loaded lived only in that earlier request. With the override box ticked, SaveToSettings
        /// copies the control values in and saves them. Otherwise the site's stored settings are
        /// deleted, and the out value becomes the parameterless load, which takes no site.
        /// </summary>
        private void SaveSettings(out CopyMoveSettings settings)
        {
            settings = CopyMoveSettings.Load(SPContext.Current.Site);
            if (OverrideCheckBox.Checked)
            {
                // Save the values to the property bag
                this.SaveToSettings(settings);
                return;
            }

            // Reset the settings for the site
            settings.Delete();
            settings = CopyMoveSettings.Load();
        }

        /// <summary>
        /// Overwrites each setting whose control exists, leaving the loaded value for any missing
        /// control, then persists the whole object once with Update.
        /// </summary>
        private void SaveToSettings(CopyMoveSettings settings)
        {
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
                // Splitting on both '\r' and '\n' accepts either line ending. The empty pieces
                // between \r and \n, and any blank or whitespace-only lines, are dropped after
                // Trim. Example: "Docs\r\n  Pages \r\n" splits into Docs, an empty piece, "  Pages
                // ", and two empty pieces, and stores Docs and Pages. Clearing first makes lines
                // the user deleted disappear from the stored list.
                settings.CompatibleLists.Clear();
                foreach (var line in CompatibleLists.Text.Split(new char[] { '\r', '\n' }))
                {
                    string name = line.Trim();
                    if (name != String.Empty)
                    {
                        settings.CompatibleLists.Add(new ConfigurationString(name));
                    }
                }
            }

            if (SiteUrls != null)
            {
                // Parsed the same way as the compatible lists; each URL is stored as trimmed text
                // with no further checking.
                settings.SiteUrls.Clear();
                foreach (var siteUrl in SiteUrls.Text.Split(new char[] { '\r', '\n' }))
                {
                    string url = siteUrl.Trim();
                    if (url != String.Empty)
                    {
                        settings.SiteUrls.Add(new ConfigurationString(url));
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
                // SelectedValue is one of the state names added by SetCopyMoveOption, so
                // Enum.Parse maps it back to the matching member; a value that names no member
                // makes Enum.Parse throw.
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

            if (CustomJSUrl != null)
            {
                // An empty box is stored as null rather than an empty string; text made only of
                // spaces is not empty and is kept as entered.
                settings.CustomJSUrl = !string.IsNullOrEmpty(CustomJSUrl.Text) ? CustomJSUrl.Text : null;
            }
            
            // Update is called once, after all fields are set, so the changes are saved together.
            settings.Update();
        }

        #endregion
    }
}

/*
 * Shows and saves which copy, move, export and import actions one list enables, plus an override
 * flag and a hide-destination flag. The constructor wires the page events. Init makes sure
 * CopyMoveApplication is initialized, Load hooks up the OK button and the override checkbox, and
 * PreRender fills the controls from the stored list configuration on the first request only. On
 * OK, the list's configuration is rebuilt entirely from the checkbox states and persisted, and the
 * user is sent back to the referring page.
 */
using System;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using AldaTec.Diagnostics;
using AldaTec.Platform.ApplicationPages;

namespace AldaTec.CopyMove.ApplicationPages
{
    public class ListSettingsPage : BRIRERELLayoutsPageBase
    {
        /// <summary>
        /// These are filled from the controls with matching IDs in the page markup; the override
        /// box enables or disables the four action boxes as a group.
        /// </summary>
        protected CheckBox EnabledActionsOverrideCheckBox;
        protected CheckBox CopyActionCheckBox;
        protected CheckBox MoveActionCheckBox;
        protected CheckBox ExportActionCheckBox;
        protected CheckBox ImportActionCheckBox;
        protected CheckBox HideDestinationCheckBox;
        protected Button OkButton;

        private readonly ILog _logger = LogManager.GetLogger();

        public ListSettingsPage()
        {
            Init += PageInit;
            Load += PageLoad;
            PreRender += PagePreRender;
        }

        protected override bool RequireSiteAdministrator
        {
            get
            {
                return false;
            }
        }

        protected override SPBasePermissions RightsRequired
        {
            get
            {
                return SPBasePermissions.ManageLists;
            }
        }

        private void PageInit(object sender, EventArgs e)
        {
            if (!CopyMoveApplication.IsInitialized)
            {
                CopyMoveApplication.Initialize();
            }
        }

        private void PageLoad(object sender, EventArgs e)
        {
            // Handlers are attached on every request because delegates are not kept across
            // postbacks; Load runs before postback events are raised, so Click and CheckedChanged
            // still reach these handlers.
            OkButton.Click += OkButtonClick;
            // AutoPostBack makes ticking the override box post back at once, so the action boxes
            // are enabled or disabled without pressing OK.
            EnabledActionsOverrideCheckBox.AutoPostBack = true;
            EnabledActionsOverrideCheckBox.CheckedChanged += EnabledActionsOverrideCheckBox_CheckedChanged;
        }

        private void PagePreRender(object sender, EventArgs e)
        {
            // Storage is read only on the first GET; on postbacks the boxes keep the posted and
            // view-state values, and reloading here would overwrite the user's unsaved edits.
            if (!Page.IsPostBack)
            {
                InitPage();
            }
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            // Save and redirect happen only when every validator on the page passed; otherwise the
            // page renders again with the entered values.
            if (Page.IsValid)
            {
                Save();
                RedirectToReferrer();
            }
        }

        private void EnabledActionsOverrideCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            UpdateEnabledActionControls(EnabledActionsOverrideCheckBox.Checked);
        }

        private SPList TargetList
        {
            get
            {
                // Rebuilt from the List query-string value on each access; Guid.Parse throws on a
                // missing or malformed value, and passing true to GetList makes an unknown list
                // throw instead of returning null.
                return SPContext.Current.Web.Lists.GetList(Guid.Parse(Page.Request.QueryString["List"]), true);
            }
        }

        private void InitPage()
        {
            var config = CopyMoveListConfiguration.Load(TargetList);
            if (config != null)
            {
                // Each box is checked when its flag bit is set; for example, EnabledActions of
                // Copy | Export checks Copy and Export and leaves Move and Import clear.
                CopyActionCheckBox.Checked = (config.EnabledActions & CopyMoveOperation.Copy) > CopyMoveOperation.None;
                MoveActionCheckBox.Checked = (config.EnabledActions & CopyMoveOperation.Move) > CopyMoveOperation.None;
                ExportActionCheckBox.Checked = (config.EnabledActions & CopyMoveOperation.Export) > CopyMoveOperation.None;
                ImportActionCheckBox.Checked = (config.EnabledActions & CopyMoveOperation.Import) > CopyMoveOperation.None;
                // When the stored override is null, the override box and the action boxes' enabled
                // state stay as the markup declares them.
                if (config.OverrideEnabledActions != null)
                {
                    EnabledActionsOverrideCheckBox.Checked = config.OverrideEnabledActions.Value;
                    UpdateEnabledActionControls(config.OverrideEnabledActions.Value);
                }
                if (config.HideDestination != null)
                {
                    HideDestinationCheckBox.Checked = config.HideDestination.Value;
                }
            }
            else
            {
                // With no stored configuration the action boxes are shown disabled, as for an
                // unticked override.
                UpdateEnabledActionControls(false);
            }
        }

        private void UpdateEnabledActionControls(bool enabled)
        {
            // Each box is null-checked, so the markup can omit any of the four.
            if (CopyActionCheckBox != null)
            {
                CopyActionCheckBox.Enabled = enabled;
            }
            if (MoveActionCheckBox != null)
            {
                MoveActionCheckBox.Enabled = enabled;
            }
            if (ExportActionCheckBox != null)
            {
                ExportActionCheckBox.Enabled = enabled;
            }
            if (ImportActionCheckBox != null)
            {
                ImportActionCheckBox.Enabled = enabled;
            }
        }

        private void Save()
        {
            try
            {
                var config = CopyMoveListConfiguration.Create(TargetList);
                UpdateProperties(config);
            }
            catch (Exception error)
            {
                // The failure is logged at fatal level and rethrown, so OkButtonClick never
                // reaches the redirect after a failed save.
                _logger.Fatal(error.Message, error);
                throw;
            }
        }

        private void UpdateProperties(CopyMoveListConfiguration config)
        {
            // Starting from None means an unticked box clears its bit; ticking Copy and Import
            // gives Copy | Import. HideDestination and the override are always written as concrete
            // booleans, never null.
            config.EnabledActions = CopyMoveOperation.None;
            config.HideDestination = HideDestinationCheckBox.Checked;
            config.OverrideEnabledActions = EnabledActionsOverrideCheckBox.Checked;
            if (CopyActionCheckBox.Checked)
            {
                config.EnabledActions |= CopyMoveOperation.Copy;
            }
            if (MoveActionCheckBox.Checked)
            {
                config.EnabledActions |= CopyMoveOperation.Move;
            }
            if (ExportActionCheckBox.Checked)
            {
                config.EnabledActions |= CopyMoveOperation.Export;
            }
            if (ImportActionCheckBox.Checked)
            {
                config.EnabledActions |= CopyMoveOperation.Import;
            }
            // Nothing is persisted until this call, after every property has been set.
            config.Update();
        }
    }
}

namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Diagnostics;
    using Microsoft.SharePoint;
    using Platform;

    /// <summary>
    /// Provides functionality for moving SharePoint content.
    /// </summary>
    ///
    public class MoveTargetDialog : TargetTreeDialog
    {
        protected Button MoveButton;

        private readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// Initializes a new instance of the MoveTargetDialog class.
        /// </summary>
        ///
        public MoveTargetDialog()
        {
            Init += this.PageInit;
            Load += this.PageLoad;
        }

        /// <summary>
        /// Handles the Init event of the Page control.
        /// </summary>
        ///
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        ///
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        ///
        private void PageInit(
            object sender,
            EventArgs e)
        {
            this.MoveButton.Click += this.MoveButtonClick;
        }

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        ///
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        ///
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        ///
        private void PageLoad(
            object sender,
            EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                this.LoadData();
            }
        }

        /// <summary>
        /// Handles the Click event of the MoveButton control.
        /// </summary>
        ///
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        ///
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        ///
        private void MoveButtonClick(
            object sender,
            EventArgs e)
        {
            try
            {
                if (this.IsValid)
                {
                    this.StartTransaction();
                }
            }
            catch (Licensing.LicenseException ex)
            {
                this.SetErrorStatus(ex.Message);
            }
            catch (Exception ex)
            {
                this.SetErrorStatus(ex);
                this.log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Creates item transaction.
        /// </summary>
        ///
        /// <returns>
        /// The new item transaction.
        /// </returns>
        ///
        protected internal override CopyMoveItemTransaction CreateItemTransaction()
        {
            CopyMoveItemTransaction transaction = base.CreateItemTransaction();

            // Disabled and Hidden settings override the user's choices; with Unchecked or Checked,
            // the values from the base transaction are kept.
            if (Settings.MovePropertiesOptionState == CopyMoveOptionState.Disabled)
            {
                transaction.IncludeTimestamps = false;
                transaction.IncludeUserInfo = false;
            }
            else if (Settings.MovePropertiesOptionState == CopyMoveOptionState.Hidden)
            {
                transaction.IncludeTimestamps = true;
                transaction.IncludeUserInfo = true;
            }

            if (Settings.MoveVersionsOptionState == CopyMoveOptionState.Disabled)
            {
                transaction.IncludeVersions = false;
            }
            else if (Settings.MoveVersionsOptionState == CopyMoveOptionState.Hidden)
            {
                transaction.IncludeVersions = true;
            }

            if (Settings.MovePermissionsOptionState == CopyMoveOptionState.Disabled)
            {
                transaction.IncludeSecurity = false;
            }
            else if (Settings.MovePermissionsOptionState == CopyMoveOptionState.Hidden)
            {
                transaction.IncludeSecurity = true;
            }

            return transaction;
        }

        /// <summary>
        /// Initialize a move transaction using target dialog UI data.
        /// </summary>
        ///
        /// <exception cref="System.Exception"> Thrown when a System error condition occurs.
        /// </exception>
        ///
        private void StartTransaction()
        {
            this.log.Debug("MoveTargetDialog.StartTransaction");

            // A hidden option div means the setting was forced, so its checkbox is set before the
            // transaction is built from the checkboxes.
            if (!this.IncludeSystemPropertiesDiv.Visible)
            {
                this.IncludeSystemPropertiesCheckBox.Checked = true;
            }

            if (!this.IncludeVersionsDiv.Visible)
            {
                this.IncludeVersionsCheckBox.Checked = true;
            }

            if (!this.IncludeSecurityDiv.Visible)
            {
                this.IncludeSecurityCheckBox.Checked = true;
            }

            var transaction = this.CreateItemTransaction();
            if (transaction != null)
            {
                transaction.SourceUrl = this.GetSourceFolderUrl();
                // Moves always overwrite existing files in the target.
                transaction.FileExistsAction = CopyMoveFileExistsAction.Overwrite;

                this.StartTransaction(transaction, CopyMoveOperation.Move);
            }
        }

        /// <summary>
        /// Load any data required by the UI.
        /// </summary>
        ///
        private void LoadData()
        {
            if (this.IncludeSystemPropertiesDiv != null)
            {
                // Disabled and Hidden both hide the option; only Checked pre-ticks the box.
                if (Settings.MovePropertiesOptionState == CopyMoveOptionState.Disabled ||
                    Settings.MovePropertiesOptionState == CopyMoveOptionState.Hidden)
                {
                    this.IncludeSystemPropertiesDiv.Visible = false;
                }
            }

            if (this.IncludeSystemPropertiesCheckBox != null)
            {
                if (Settings.MovePropertiesOptionState == CopyMoveOptionState.Checked)
                {
                    this.IncludeSystemPropertiesCheckBox.Checked = true;
                }
            }

            if (this.IncludeVersionsDiv != null)
            {
                if (Settings.MoveVersionsOptionState == CopyMoveOptionState.Disabled ||
                    Settings.MoveVersionsOptionState == CopyMoveOptionState.Hidden)
                {
                    this.IncludeVersionsDiv.Visible = false;
                }
            }

            if (this.IncludeVersionsCheckBox != null)
            {
                if (Settings.MoveVersionsOptionState == CopyMoveOptionState.Checked)
                {
                    this.IncludeVersionsCheckBox.Checked = true;
                }
            }

            if (this.IncludeSecurityDiv != null)
            {
                if (Settings.MovePermissionsOptionState == CopyMoveOptionState.Disabled ||
                    Settings.MovePermissionsOptionState == CopyMoveOptionState.Hidden)
                {
                    this.IncludeSecurityDiv.Visible = false;
                }
            }

            if (this.IncludeSecurityCheckBox != null)
            {
                if (Settings.MovePermissionsOptionState == CopyMoveOptionState.Checked)
                {
                    this.IncludeSecurityCheckBox.Checked = true;
                }
            }

            // The options row is hidden when all three options are hidden. This dereferences the
            // divs that were null-checked above.
            this.OptionsRow.Visible = this.IncludeSystemPropertiesDiv.Visible ||
                this.IncludeVersionsDiv.Visible ||
                this.IncludeSecurityDiv.Visible;
        }
    }
}

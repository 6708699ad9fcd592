/*
 * Target page of the copy flow. Its Copy button turns the request's transaction context and the
 * option checkboxes into an item transaction and starts it as a copy. On the first GET,
 * LoadViewState adjusts the option blocks from the copy settings. On postback, CopyButtonClick
 * checks validity and builds the transaction through CreateItemTransaction, where the settings can
 * override the checkbox values. It then sets the source folder and the file-exists rule and hands
 * the transaction to the base class. License failures show only their message; other failures go
 * through SetErrorStatus and are logged.
 */
namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using System.Web.UI.WebControls;
    using AldaTec.CopyMove;
    using AldaTec.Diagnostics;

    public class CopyTargetDialog : TargetTreeDialog
    {
        protected Button CopyButton;

        private readonly ILog logger = LogManager.GetLogger();

        public CopyTargetDialog()
        {
            // Both handlers are attached in the constructor so they run on every request. The
            // button's Click is wired in PageInit, once the markup's control field is assigned.
            this.Init += this.PageInit;
            this.Load += this.PageLoad;
        }

        private void PageInit(object sender, EventArgs e)
        {
            this.CopyButton.Click += this.CopyButtonClick;
        }

        private void PageLoad(object sender, EventArgs e)
        {
            // Option defaults are applied only on the first GET. On postback the checkboxes keep
            // what the user submitted.
            if (!this.Page.IsPostBack)
            {
                this.LoadViewState();
            }
        }

        private void CopyButtonClick(object sender, EventArgs e)
        {
            try
            {
                // An invalid form starts nothing, and no status message is set here.
                if (this.IsValid)
                {
                    this.StartTransaction();
                }
            }
            catch (Licensing.LicenseException ex)
            {
                // License exceptions carry a message meant for the user, so it is shown as is and
                // nothing is logged.
                this.SetErrorStatus(ex.Message);
            }
            catch (Exception ex)
            {
                // SetErrorStatus shows the full exception text only when detailed errors are
                // enabled; the error is logged with its exception either way.
                this.SetErrorStatus(ex);
                this.logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Disabled forces an option off and Hidden forces it on, whatever the form submitted;
        /// Unchecked and Checked leave the base class's checkbox-derived value unchanged.
        /// </summary>
        protected internal override CopyMoveItemTransaction CreateItemTransaction()
        {
            // The transaction starts from the base class's result, and each option state below can
            // only replace a flag. Example: with CopyVersionsOptionState Hidden, a form with the
            // versions box unticked still gives IncludeVersions true.
            CopyMoveItemTransaction transaction = base.CreateItemTransaction();
            // One setting drives both timestamps and user info, so when it forces a value, the two
            // change together.
            if (this.Settings.CopyPropertiesOptionState == CopyMoveOptionState.Disabled)
            {
                transaction.IncludeTimestamps = false;
                transaction.IncludeUserInfo = false;
            }
            else if (this.Settings.CopyPropertiesOptionState == CopyMoveOptionState.Hidden)
            {
                transaction.IncludeTimestamps = true;
                transaction.IncludeUserInfo = true;
            }

            if (this.Settings.CopyVersionsOptionState == CopyMoveOptionState.Disabled)
            {
                transaction.IncludeVersions = false;
            }
            else if (this.Settings.CopyVersionsOptionState == CopyMoveOptionState.Hidden)
            {
                transaction.IncludeVersions = true;
            }

            if (this.Settings.CopyPermissionsOptionState == CopyMoveOptionState.Disabled)
            {
                transaction.IncludeSecurity = false;
            }
            else if (this.Settings.CopyPermissionsOptionState == CopyMoveOptionState.Hidden)
            {
                transaction.IncludeSecurity = true;
            }

            return transaction;
        }

        private void StartTransaction()
        {
            this.logger.Debug("CopyTargetDialog.StartTransaction");
            CopyMoveItemTransaction transaction = this.CreateItemTransaction();
            // When no transaction is produced, nothing is started and no message is set here.
            if (transaction != null)
            {
                // The source is the folder the dialog was opened from, resolved from the request
                // context. TargetUrl comes from the base transaction.
                transaction.SourceUrl = this.GetSourceFolderUrl();
                // A copy into the same folder is compared case-insensitively, so ".../Docs"
                // matches ".../docs"; such a copy renames clashing files rather than overwriting
                // the originals. Any other target overwrites files that have the same name.
                if (transaction.SourceUrl.Equals(transaction.TargetUrl, StringComparison.OrdinalIgnoreCase))
                {
                    transaction.FileExistsAction = CopyMoveFileExistsAction.Rename;
                }
                else
                {
                    transaction.FileExistsAction = CopyMoveFileExistsAction.Overwrite;
                }

                // This base-class overload is where the transaction is actually handed off as a
                // Copy.
                this.StartTransaction(transaction, CopyMoveOperation.Copy);
            }
        }

        /// <summary>
        /// Hides each option block whose state is Disabled or Hidden, since those values are
        /// forced in CreateItemTransaction, and pre-ticks boxes whose state is Checked.
        /// </summary>
        private void LoadViewState()
        {
            // The same pattern repeats for each of the three options. A null check lets a page
            // layout leave out a block or checkbox.
            if (this.IncludeSystemPropertiesDiv != null)
            {
                if (this.Settings.CopyPropertiesOptionState == CopyMoveOptionState.Disabled
                    || this.Settings.CopyPropertiesOptionState == CopyMoveOptionState.Hidden)
                {
                    this.IncludeSystemPropertiesDiv.Visible = false;
                }
            }

            if (this.IncludeSystemPropertiesCheckBox != null && this.Settings.CopyPropertiesOptionState == CopyMoveOptionState.Checked)
            {
                this.IncludeSystemPropertiesCheckBox.Checked = true;
            }

            if (this.IncludeVersionsDiv != null)
            {
                if (this.Settings.CopyVersionsOptionState == CopyMoveOptionState.Disabled
                    || this.Settings.CopyVersionsOptionState == CopyMoveOptionState.Hidden)
                {
                    this.IncludeVersionsDiv.Visible = false;
                }
            }

            if (this.IncludeVersionsCheckBox != null && this.Settings.CopyVersionsOptionState == CopyMoveOptionState.Checked)
            {
                this.IncludeVersionsCheckBox.Checked = true;
            }

            if (this.IncludeSecurityDiv != null)
            {
                if (this.Settings.CopyPermissionsOptionState == CopyMoveOptionState.Disabled
                    || this.Settings.CopyPermissionsOptionState == CopyMoveOptionState.Hidden)
                {
                    this.IncludeSecurityDiv.Visible = false;
                }
            }

            if (this.IncludeSecurityCheckBox != null && this.Settings.CopyPermissionsOptionState == CopyMoveOptionState.Checked)
            {
                this.IncludeSecurityCheckBox.Checked = true;
            }

            // The options row is hidden only when all three blocks are hidden. Example: properties
            // Disabled, versions Hidden and permissions Hidden gives false || false || false, so
            // the row is hidden too.
            this.OptionsRow.Visible = this.IncludeSystemPropertiesDiv.Visible || this.IncludeVersionsDiv.Visible || this.IncludeSecurityDiv.Visible;
        }
    }
}

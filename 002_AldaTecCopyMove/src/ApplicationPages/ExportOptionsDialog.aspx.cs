/*
 * Options page for exporting the items of the current transaction into a zip file under the
 * temporary files location. On the first GET it pre-ticks the version and permission boxes from
 * the move settings. On postback it checks validity and builds the item transaction through the
 * base class. It then points the transaction from the source folder to a zip named after the
 * transaction id and starts it as an export. License errors are shown by message; other failures
 * go through SetErrorStatus and are logged.
 */
namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using System.IO;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint.WebPartPages;
    using AldaTec.CopyMove;
    using AldaTec.Diagnostics;
    using AldaTec.Platform;
    using AldaTec.Platform.Extensions;

    public class ExportOptionsDialog : TargetDialog
    {
        private readonly ILog logger = LogManager.GetLogger();

        protected System.Web.UI.WebControls.Button ExportButton;

        public ExportOptionsDialog()
        {
            this.Init += this.PageInit;
            this.Load += this.PageLoad;
        }

        private void PageInit(object sender, EventArgs e)
        {
            this.ExportButton.Click += this.ExportButtonClick;
        }

        private void PageLoad(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                this.LoadViewState();
            }
        }

        private void ExportButtonClick(object sender, EventArgs e)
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
                this.logger.Error(ex.Message, ex);
            }
        }

        private void LoadViewState()
        {
            // Any move state other than Checked leaves the box unticked, and no option block is
            // hidden here.
            this.IncludeVersionsCheckBox.Checked = this.Settings.MoveVersionsOptionState == CopyMoveOptionState.Checked;
            this.IncludeSecurityCheckBox.Checked = this.Settings.MovePermissionsOptionState == CopyMoveOptionState.Checked;
        }

        private void StartTransaction()
        {
            this.logger.Debug("ExportOptionsDialog.StartTransaction");
            
            CopyMoveItemTransaction transaction = this.CreateItemTransaction();
            if (transaction != null)
            {
                transaction.SourceUrl = this.GetSourceFolderUrl();
                // Example: transaction id "abc" gives "abc.zip" inside TemporaryFilesLocation.
                transaction.TargetUrl = Path.Combine(this.Settings.TemporaryFilesLocation, transaction.Id + ".zip");
                // These are set after the base transaction is built, so any form choice for
                // timestamps or user info is replaced.
                transaction.IncludeTimestamps = true;
                transaction.IncludeUserInfo = true;
                
                this.StartTransaction(transaction, CopyMoveOperation.Export);
            }
        }
    }
}

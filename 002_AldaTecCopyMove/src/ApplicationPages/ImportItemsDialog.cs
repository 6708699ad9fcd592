namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using System.IO;
    using System.Web.UI.WebControls;
    using AldaTec.Diagnostics;

    /// <summary>
    /// Second step of the import: the uploaded package has been extracted under the transaction
    /// id; the user confirms the target folder and options and the import starts.
    /// </summary>
    public class ImportItemsDialog : TargetDialog
    {
        protected Button ImportButton;

        private readonly ILog logger = LogManager.GetLogger();

        public ImportItemsDialog()
        {
            this.Init += this.PageInit;
        }

        private void PageInit(object sender, EventArgs e)
        {
            this.ImportButton.Click += this.ImportButtonClick;
        }

        private void ImportButtonClick(object sender, EventArgs e)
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

        /// <summary>
        /// The package was extracted by the upload dialog into the folder named after the
        /// transaction id, which the import reads.
        /// </summary>
        private void StartTransaction()
        {
            this.logger.Debug("ImportItemsDialog.StartTransaction");
            CopyMoveItemTransaction transaction = this.CreateItemTransaction();
            transaction.SourceUrl = Path.Combine(this.Settings.TemporaryFilesLocation, this.TransactionInfo.Id);
            this.StartTransaction(transaction, CopyMoveOperation.Import);
        }
    }
}

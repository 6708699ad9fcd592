namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using System.IO;
    using System.Web.UI.WebControls;
    using Microsoft.SharePoint;
    using AldaTec.Platform;
    using Microsoft.SharePoint.Utilities;

    /// <summary>
    /// ExportDialog page allowing the user to export folders or views.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Query string parameters:
    /// </para>
    /// <list type="table">
    ///     <listheader>
    ///         <term>Name</term>
    ///         <description>Description</description>
    ///     </listheader>
    ///     <item>
    ///         <term>SpppUrl</term>
    ///         <description>The URL to the library or folder that is to export files from.</description>
    ///     </item>
    ///     <item>
    ///         <term>Items</term>
    ///         <description>A comma-separated list of IDs for the items which should be exported.</description>
    ///     </item>
    /// </list>
    /// </remarks>
    public class ExportItemsDialog : ItemsDialog
    {
        /// <summary>Button that starts the export of a folder.</summary>
        protected Button ExportButton;

        /// <summary>Instance of <see cref="Diagnostics.ILog"/>.</summary>
        private readonly Diagnostics.ILog log = Diagnostics.LogManager.GetLogger();

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportItemsDialog"/> class.
        /// </summary>
        public ExportItemsDialog()
        {
            this.Init += this.PageInit;
            this.Load += this.PageLoad;
        }

        /// <summary>
        /// Handles the initial page event by attaching events to elements.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void PageInit(object sender, EventArgs e)
        {
            // The Click handler is attached during Init so it is in place when ASP.NET raises
            // postback events, which happens after Load.
            this.ExportButton.Click += this.ExportButtonClick;
        }

        /// <summary>
        /// Handles the page load event by performing the page update.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void PageLoad(object sender, EventArgs e)
        {
            // Defaults from Settings are applied only on the first request, so on postback the
            // checkbox state the user posted is kept.
            if (!this.Page.IsPostBack)
            {
                this.PopulateControls();
            }
        }

        /// <summary>
        /// Handle the export button click event.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ExportButtonClick(object sender, EventArgs e)
        {
            try
            {
                if (this.Page.IsValid)
                {
                    this.StartExportTransction();
                }
            }
            catch (Exception ex)
            {
                // Failures are shown on the page and logged rather than rethrown, so the dialog
                // stays open.
                this.SetErrorStatus(ex);
                this.log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Populates the form controls.
        /// </summary>
        private void PopulateControls()
        {
            this.IncludeVersionsCheckBox.Checked = this.Settings.MoveVersionsOptionState == CopyMoveOptionState.Checked;
            this.IncludeSecurityCheckBox.Checked = this.Settings.MovePermissionsOptionState == CopyMoveOptionState.Checked;
        }

        /// <summary>
        /// Starts the export process.
        /// </summary>
        private void StartExportTransction()
        {
            this.log.Debug("ExportOptionsDialog.StartTransaction");
            // Item IDs are read from the posted form field "items", not the query string. A
            // missing or empty value leaves ItemIds null, and that null becomes transaction.Items.
            var items = this.Page.Request.Form["items"];
            if (!string.IsNullOrEmpty(items))
            {
                // Split keeps empty entries, so "3,,5" yields three IDs with an empty one in the
                // middle.
                this.Parameters.ItemIds = items.Split(',');
            }
            else
            {
                this.Parameters.ItemIds = null;
            }

            var transaction = new CopyMoveItemTransaction(this.Parameters.Id);
            transaction.SourceUrl = this.GetSourceFolderUrl();
            // The archive is named after the transaction ID, as <TemporaryFilesLocation>\<id>.zip.
            transaction.TargetUrl = Path.Combine(this.Settings.TemporaryFilesLocation, transaction.Id + ".zip");
            transaction.IncludeTimestamps = true;
            transaction.IncludeUserInfo = true;
            // A missing checkbox control counts as unchecked.
            transaction.IncludeVersions = this.IncludeVersionsCheckBox != null ? this.IncludeVersionsCheckBox.Checked : false;
            transaction.IncludeSecurity = this.IncludeSecurityCheckBox != null ? this.IncludeSecurityCheckBox.Checked : false;
            transaction.IncludeFolders = true;
            transaction.Items = this.Parameters.ItemIds;

            // The transaction is stored before the progress page is shown, because that page
            // receives only the transaction ID.
            CopyMoveOperationManager.SetTransaction(transaction, CopyMoveOperation.Export, true);

            this.ShowProgressPage(transaction.Id, CopyMoveOperation.Export);
        }
    }
}

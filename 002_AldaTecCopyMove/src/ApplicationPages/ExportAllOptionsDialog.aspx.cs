/*
 * Options page for exporting a whole folder or list into a zip file under the temporary files
 * location. On the first GET it works out whether the context points at a subfolder or at the list
 * root. It keeps that source URL in view state and fills the scope and description texts from
 * resources chosen by list type. On postback it builds a folder item transaction or a list
 * transaction from that stored URL. It sets the include flags from the checkboxes, optionally adds
 * a filter cut from the selected view's query, and starts an export.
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

    public class ExportAllOptionsDialog : TargetDialog
    {
        private readonly ILog logger = LogManager.GetLogger();

        protected System.Web.UI.WebControls.Literal DescriptionLiteral;
        protected System.Web.UI.WebControls.CheckBox FolderScopeCheckBox;
        protected System.Web.UI.WebControls.CheckBox ViewScopeCheckBox;
        protected System.Web.UI.WebControls.Literal FolderScopeLiteral;
        protected System.Web.UI.WebControls.Literal ViewScopeLiteral;
        protected System.Web.UI.WebControls.Button ExportButton;

        public ExportAllOptionsDialog()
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
            // Defaults come from the Move option states, not the Copy ones. Any state other than
            // Checked leaves the box unticked.
            this.IncludeVersionsCheckBox.Checked = this.Settings.MoveVersionsOptionState == CopyMoveOptionState.Checked;
            this.IncludeSecurityCheckBox.Checked = this.Settings.MovePermissionsOptionState == CopyMoveOptionState.Checked;

            using (var webContext = this.TransactionInfo.GetBRIRERELContext())
            {
                // An empty ViewId uses the default view. A requested view that is not found, or
                // has an empty title, also falls back to the default view below.
                var view = (this.TransactionInfo.ViewId != Guid.Empty) ? 
                    webContext.List.TryGetView(this.TransactionInfo.ViewId) : 
                    webContext.List.DefaultView;

                if (view == null || string.IsNullOrEmpty(view.Title))
                {
                    view = webContext.List.DefaultView;
                }

                // Comparing unique ids tells a subfolder from the list root. Only one of the two
                // view state keys is ever written, and StartTransaction relies on that to choose
                // the transaction type.
                if (webContext.Folder.UniqueId != webContext.List.RootFolder.UniqueId)
                {
                    this.ViewState["ExportFolderUrl"] = Common.Url.Combine(webContext.Web.Url, webContext.Folder.Url);
                    this.FolderScopeLiteral.Text = ExportOptions_CreateText(webContext.List, @"FolderScopeLiteral_Text_Template", webContext.Folder.Name);
                }
                else
                {
                    this.ViewState["ExportListUrl"] = Common.Url.Combine(webContext.Web.Url, webContext.List.RootFolder.Url);
                    this.FolderScopeLiteral.Text = ExportOptions_CreateText(webContext.List, @"FolderScopeLiteral_Text");
                }

                // Discussion boards get no folder-scope option. The box is hidden and unticked, so
                // IncludeFolders in StartTransaction ends up true for them.
                if (webContext.List.BaseTemplate == SPListTemplateType.DiscussionBoard || webContext.List.BaseType == SPBaseType.DiscussionBoard)
                {
                    this.FolderScopeLiteral.Visible = false;
                    this.FolderScopeCheckBox.Visible = false;
                    this.FolderScopeCheckBox.Checked = false;
                }

                // The label names the view after fallback. The filter in StartTransaction instead
                // uses the requested ViewId only.
                if (view != null)
                {
                    this.ViewScopeLiteral.Text = ExportOptions_CreateText(webContext.List, @"ViewScopeLiteral_Text_Template", view.Title);
                }

                this.DescriptionLiteral.Text = ExportOptions_CreateText(webContext.List, @"Description");
            }
        }

        private void StartTransaction()
        {
            this.logger.Debug("ExportAllOptionsDialog.StartTransaction");

            CopyMoveTransaction transaction;

            // These are the values LoadViewState stored on the first load; view state carries them
            // through the postback.
            string exportFolderUrl = (string)this.ViewState["ExportFolderUrl"];
            string exportListUrl = (string)this.ViewState["ExportListUrl"];

            // A subfolder is exported as an item transaction whose only item is the folder URL
            // itself. The list root uses a list transaction instead.
            if (!string.IsNullOrEmpty(exportFolderUrl))
            {
                var folderTransaction = new CopyMoveItemTransaction(this.TransactionInfo.Id);
                folderTransaction.Items = new string[] { exportFolderUrl };
                transaction = folderTransaction;
                transaction.SourceUrl = exportFolderUrl;
            }
            else if (!string.IsNullOrEmpty(exportListUrl))
            {
                transaction = new CopyMoveListTransaction(this.TransactionInfo.Id);
                transaction.SourceUrl = exportListUrl;
            }
            else
            {
                // If neither key is set, the export stops here. ExportButtonClick catches this and
                // reports it through SetErrorStatus.
                throw new InvalidOperationException("Missing export source url");
            }

            // The zip is named after the transaction id. Example: id "abc" with location "C:\Temp"
            // gives "C:\Temp\abc.zip".
            transaction.TargetUrl = Path.Combine(this.Settings.TemporaryFilesLocation, transaction.Id + ".zip");
            // Timestamps and user info are switched on for every export from this page; no option
            // controls them.
            transaction.IncludeTimestamps = true;
            transaction.IncludeUserInfo = true;
            transaction.IncludeVersions = this.IncludeVersionsCheckBox != null ? this.IncludeVersionsCheckBox.Checked : false;
            transaction.IncludeSecurity = this.IncludeSecurityCheckBox != null ? this.IncludeSecurityCheckBox.Checked : false;
            // IncludeFolders is the inverse of the folder-scope box: ticked gives false, unticked
            // gives true, and a missing box gives false.
            transaction.IncludeFolders = this.FolderScopeCheckBox != null ? !this.FolderScopeCheckBox.Checked : false;

            // A filter is added only when the view-scope box is ticked and the request named a
            // view. The default view used for the label is never used as a filter.
            if (this.ViewScopeCheckBox != null && this.ViewScopeCheckBox.Checked)
            {
                if (this.TransactionInfo.ViewId != Guid.Empty)
                {
                    using (var webContext = this.TransactionInfo.GetBRIRERELContext())
                    {
                        var view = webContext.List.GetView(this.TransactionInfo.ViewId);
                        transaction.ExportFilter = CreateExportFilter(view);
                    }
                }
            }

            // start transaction
            this.StartTransaction(transaction, CopyMoveOperation.Export);
        }

        private static string CreateExportFilter(SPView view)
        {
            // Example: a query "<Where>A</Where><OrderBy>B</OrderBy>" gives both fragments joined,
            // Where first. A query with only OrderBy gives that fragment alone, and one with
            // neither gives null, meaning no filter.
            string where = Export_GetIncludedQueryFragment(view.Query, "Where");
            string orderBy = Export_GetIncludedQueryFragment(view.Query, "OrderBy");

            string exportFilter = where;
            if (exportFilter != null && orderBy != null)
            {
                exportFilter += orderBy;
            }
            else if (exportFilter == null)
            {
                exportFilter = orderBy;
            }

            return exportFilter;
        }

        private static string Export_GetIncludedQueryFragment(string query, string name)
        {
            string fragment = null;

            if (!string.IsNullOrEmpty(query))
            {
                string nameStartTag = @"<" + name + @">";
                string nameEndTag = @"</" + name + @">";

                // Only the first occurrence of each tag is used, matched case-insensitively, and
                // the fragment keeps its own tags. Example: "<Where>X</Where>" gives start 0 and
                // end 8, so the length is 8 - 0 + 8 = 16, the whole string.
                int startIndex = query.IndexOf(nameStartTag, StringComparison.OrdinalIgnoreCase);
                int endIndex = query.IndexOf(nameEndTag, StringComparison.OrdinalIgnoreCase);

                // A start tag with attributes, such as <Where x='1'>, or a self-closing tag does
                // not match, so the result is null.
                if (startIndex >= 0 && endIndex > startIndex)
                {
                    int length = endIndex - startIndex + nameEndTag.Length;
                    fragment = query.Substring(startIndex, length);
                }
            }

            return fragment;
        }

        private static string ExportOptions_CreateText(SPList list, string resourceName, params object[] args)
        {
            // Example: resourceName "Description" in a document library looks up
            // ExportAllOptionsPage_DocumentLibrary_Description; in any other list it looks up
            // ExportAllOptionsPage_Description. The args fill the resource's template.
            string resource = @"ExportAllOptionsPage_";
            if (list.BaseType == SPBaseType.DocumentLibrary)
            {
                resource += @"DocumentLibrary_";
            }

            resource += resourceName;

            return Resources.Get(resource, args);
        }
    }
}

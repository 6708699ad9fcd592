namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using AldaTec.Common;
    using AldaTec.Platform;
    using AldaTec.Platform.Extensions;
    using Microsoft.Office.DocumentManagement.DocumentSets;

    /// <summary>
    /// "New" DocumentSet page.
    /// </summary>
    /// <remarks>
    /// Query string parameters:
    /// <list type="table">
    ///     <listheader>
    ///         <term>Name</term>
    ///         <description>Description</description>
    ///     </listheader>
    ///     <item>
    ///         <term>SpppUrl</term>
    ///         <description>The URL to the doc set library wherein to create the doc set.</description>
    ///     </item>
    /// </list>
    /// </remarks>
    public class NewDocumentSetDialog : NewFolderDialog
    {
        /// <summary>Instance of <see cref="Diagnostics.ILog"/>.</summary>
        private readonly Diagnostics.ILog log = Diagnostics.LogManager.GetLogger();

        /// <summary>
        /// Initializes a new instance of the <see cref="NewDocumentSetDialog"/> class.
        /// </summary>
        public NewDocumentSetDialog()
        {
        }

        /// <summary>
        /// Populates the content type drop down with the document set content types of the list.
        /// </summary>
        /// <param name="context">Site context object.</param>
        protected override void InitializeContentTypeDropDown(BRIRERELContext context)
        {
            // Create a new document set in this current folder? That is not possible.
            if (context.Folder.IsDocumentSetOrDocumentSetFolder())
            {
                // The dialog stops here when the target folder is a document set or lies inside
                // one. The drop-down stays empty, and PopulateControls then hides its row.
                this.SetErrorStatus(Resources.Template("NewDocumentSetDialog_TargetIsDocumentSet_Template", Url.Combine(context.Web.Url, context.Folder.Url)));
                return;
            }

            // proceed normally
            foreach (SPContentType type in context.List.ContentTypes)
            {
                if (!type.Hidden)
                {
                    // This filter is the inverse of the base dialog's: only visible types derived
                    // from Document Set are offered.
                    if (type.Id.IsChildOf(SPBuiltInContentTypeId.DocumentSet))
                    {
                        ListItem item = new ListItem(type.Name, type.Id.ToString());
                        this.ContentTypeDropDown.Items.Add(item);
                    }
                }
            }

            if (this.ContentTypeDropDown.Items.Count == 0)
            {
                this.SetErrorStatus(Resources.Template("NewDocumentSetDialog_NoContentTypes_Template", context.List.Title, context.List.GetUrl()));
                this.CreateButton.Enabled = false;
                return;
            }

            // The choice is shown only when there are at least two entries. With one entry, that
            // type is used without asking.
            this.ContentTypeRow.Visible = this.ContentTypeDropDown.Items.Count > 1;
        }

        /// <summary>
        /// Creates the actual Document Set.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="folderName">Name of the new folder.</param>
        /// <param name="contentType">Type of the folder content.</param>
        /// <param name="formValues">Field values.</param>
        /// <returns>An instance of <see cref="SPListItem"/>.</returns>
        protected override SPListItem CreateFolder(BRIRERELContext context, string folderName, SPContentType contentType, Hashtable formValues)
        {
            this.log.Info("Creating Document Set '{0}' in '{1}'", folderName, this.Parameters.Target);
            var docSet = DocumentSet.Create(context.Folder, folderName, contentType.Id, formValues, true);
            // Blocks the request thread for 500 ms before the item is read back.
            Thread.Sleep(500);

            // The item is fetched again from the parent list by ID rather than taken from
            // docSet.Item. The caller then sets field values on this fresh copy and may call
            // SystemUpdate on it.
            return docSet.ParentList.GetItemById(docSet.Item.ID);
        }
    }
}

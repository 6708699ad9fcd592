/*
 * Runs a SharePoint dialog page where the user chooses the new file name, content type and
 * metadata before a copy or move. On every load the page fetches the pending transaction by
 * request id and opens the source web through a BRIRERELContext. On the first request it fills the
 * content-type drop-down and the file name; on every request it rebuilds the field-editing rows.
 * When Continue is clicked and validation passes, CopyMove writes the new target URL, field
 * overrides and content-type mapping back into the stored transaction and redirects to the
 * progress dialog. Both PageLoad and CopyMove dispose the context they create in their own finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using AldaTec.Diagnostics;
using AldaTec.Platform;
using AldaTec.Common;
using System.Web;
using System.Xml.Serialization;
using System.Data;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration;
using System.Security.Principal;
using System.Diagnostics.CodeAnalysis;
using AldaTec.Extensions;
using System.Reflection;
using AldaTec.Platform.Extensions;
using AldaTec.Platform.ECM;
using System.Data.SqlClient;
using System.Collections;

namespace AldaTec.CopyMove.ApplicationPages
{
    public class NewFileDialog : TargetPropertiesDialog
    {
        /// <summary>
        /// Protected fields, so the page markup's controls with these IDs are wired to them by
        /// ASP.NET; ContinueButton, FormRepeater, TargetContext and RequestInformation come from
        /// TargetPropertiesDialog.
        /// </summary>
        protected DropDownList ContentTypeDropDown;
        protected TextBox FileName;
        protected Label FileExtension;
        protected CustomValidator FileNameValidator;

        public NewFileDialog()
        {
            // Handlers are attached in the constructor so they are in place for the page's own
            // Init and Load events.
            Init += PageInit;
            Load += PageLoad;
        }

        private readonly ILog log = LogManager.GetLogger();

        private ILog Log
        {
            get { return log; }
        }




        private void PageInit(object sender, EventArgs e)
        {
            // Hooked during Init so both handlers exist before ASP.NET raises postback and
            // validation events for the request.
            this.FileNameValidator.ServerValidate += this.FileNameValidator_ServerValidate;
            this.ContinueButton.Click += this.ContinueButtonClick;
        }

        private void PageLoad(object sender, EventArgs eventArgs)
        {
            BRIRERELContext brirerelContext = null;
            try
            {
                // The transaction is looked up by the request id on every load, so the page itself
                // holds no copy/move state between requests.
                CopyMoveTransaction transaction = CopyMoveOperationManager.GetTransaction(this.RequestInformation.Id);
                brirerelContext = this.CreateBRIRERELContext(transaction);

                BRIRERELUrl brirerelUrl = new BRIRERELUrl(transaction.SourceUrl);
                SPFile sourceFile = brirerelContext.Web.GetFile(brirerelUrl.CanonicalPath);

                // Order matters here: the drop-down must be filled before CreateDataSource runs,
                // because it reads TargetContentType from the drop-down's selected value. On
                // postback, view state keeps the drop-down and file name, including the user's
                // edits.
                if (!this.Page.IsPostBack) this.InitializeForm(sourceFile);
                // The rows are rebuilt even on postback, because the field controls are created
                // dynamically and must exist again for their posted values to be read.
                this.FormRepeater.DataSource = this.CreateDataSource(sourceFile);
                this.FormRepeater.DataBind();
            }
            catch (Exception ex)
            {
                // Failures are shown on the page and logged rather than thrown, so the dialog
                // still renders.
                this.SetErrorStatus(ex);
                this.Log.Error(ex.Message, ex);
            }
            finally
            {
                // The context owns the SPSite and SPWeb opened in CreateBRIRERELContext, so it must be
                // disposed here.
                if (brirerelContext != null) brirerelContext.Dispose();
            }
        }

        private void ContinueButtonClick(object sender, EventArgs e)
        {
            try
            {
                this.WorkaroundDateTimeFieldError();
                // The copy starts only when every validator passed and the licence check holds;
                // otherwise the dialog stays open showing its messages.
                if (this.Page.IsValid && CopyMoveApplication.HasValidLicense) this.CopyMove();
            }
            catch (Exception ex)
            {
                this.SetErrorStatus(ex);
                this.Log.Error(ex.Message, ex);
            }
        }

        private void FileNameValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            string fileName = args.Value;
            // The fixed extension is appended only to a non-empty name, so an empty entry reaches
            // the folder check as empty rather than as just the extension; e.g. "Report" with
            // ".docx" is checked as "Report.docx".
            if (!string.IsNullOrEmpty(fileName)) fileName += this.FileExtension.Text;

            string message;
            // The folder check supplies the message text; it is cleared on success so a message
            // from an earlier postback doesn't linger.
            if (!this.TargetContext.Folder.ValidateNewFile(fileName, out message))
            {
                this.FileNameValidator.ErrorMessage = message;
                args.IsValid = false;
            }
            else
            {
                this.FileNameValidator.ErrorMessage = "";
                args.IsValid = true;
            }
        }

        private SPContentType TargetContentType
        {
            get
            {
                String selectedContentType = this.ContentTypeDropDown.SelectedValue;
                if (String.IsNullOrEmpty(selectedContentType)) return null;
                // Resolves the selected id against the target list's content types; with nothing
                // selected the property is null.
                return this.TargetContext.List.ContentTypes[new SPContentTypeId(selectedContentType)];
            }
        }

        private void InitializeForm(SPFile sourceFile)
        {
            this.InitalizeContentTypeRow(sourceFile);
            this.InitalizeFileName(sourceFile);
        }

        [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110201:DisposeCreatedSPSiteObject", Justification = "By design - SPSite object is disposed by caller")]
        [SuppressMessage("SPCAF.Rules.MemoryDisposalGroup", "SPC110203:DisposeSPWebCreatedByOpenWeb", Justification = "By design - SPWeb object is disposed by caller")]
        private BRIRERELContext CreateBRIRERELContext(CopyMoveTransaction transaction)
        {
            SPSecurity.SuppressAccessDeniedRedirectInScope suppressAccessDeniedRedirectInScope = null;
            try
            {
                suppressAccessDeniedRedirectInScope = new SPSecurity.SuppressAccessDeniedRedirectInScope();
                BRIRERELUrl brirerelUrl = new BRIRERELUrl(transaction.SourceUrl);
                SPSite brirerelSite = new SPSite(transaction.SourceUrl);
                SPWeb brirerelWeb = brirerelSite.OpenWeb();
                // The folder is the parent of the file path, and its ParentListId picks the source
                // list from the web.
                SPFolder sourceFolder = brirerelWeb.GetFolder(brirerelUrl.ParentCanonicalPath);
                SPList brirerelList = brirerelWeb.Lists[sourceFolder.ParentListId];

                return new BRIRERELContext(null, null, brirerelSite, brirerelWeb, brirerelList, sourceFolder, null);
            }
            finally
            {
                if (suppressAccessDeniedRedirectInScope != null) suppressAccessDeniedRedirectInScope.Dispose();
            }
        }

        private DataTable CreateDataSource(SPFile sourceFile)
        {
            // Builds one DataTable row per editable field of the selected target content type.
            // Each row holds an edit-mode field control and, on the first request only, the value
            // to preset.
            SPListItem entryItem = sourceFile.Item;
            IEnumerable<SPField> sharedFields = this.GetSharedFields(entryItem);

            // Get default metadata for the target folder, if one exists
            var additionalMetadata = new BRIRERELMetadataDefaults(this.TargetContext.Web, this.TargetContext.List);
            // Pairs of field name and value set as defaults on the target folder, used below as a
            // fallback when no source value maps.
            Pair[] targetMetadataDefaults = additionalMetadata.GetDefaultMetadata(this.TargetContext.Folder.ServerRelativeUrl);

            DataTable dataSource = new DataTable();
            dataSource.Columns.Add("ID", typeof(string));
            dataSource.Columns.Add("Title", typeof(string));
            dataSource.Columns.Add("Description", typeof(string));
            dataSource.Columns.Add("Control", typeof(BaseFieldControl));
            dataSource.Columns.Add("Value", typeof(object));
            dataSource.Columns.Add("Required", typeof(bool));

            // Add item to context to make validation work
            FieldInfo currentItemField = typeof(SPContext).GetField("m_ct", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

            // Reflection reads SPContext's non-public m_ct field and a non-public constructor
            // taking an HttpContext, an Int32, a Guid and an SPWeb; both are used once per field
            // below.
            ConstructorInfo spContext = typeof(SPContext).GetConstructor(
                BindingFlags.NonPublic | BindingFlags.Instance,
                null,
                new Type[] { typeof(HttpContext), typeof(Int32), typeof(Guid), typeof(SPWeb) },
                null);

            SPContentType targetContentType = this.TargetContentType;

            // One mapper is shared by all fields, so lookup values it resolves are cached across
            // the whole loop.
            SPFieldValueMapper mapper = new SPFieldValueMapper(entryItem.Web, this.TargetContext.Web);
            foreach (SPField sharedField in sharedFields)
            {
                // Skip the field if it's a Publishing field, since the ability to copy or move
                // these fields doesn't make sense.
                if (sharedField.InternalName.StartsWith("Publishing"))
                    continue;

                this.Log.Debug("Creating UI control for the target field '" + sharedField.InternalName + "'");
                // A fresh SPContext is made for each field from the target list and web with 0 as
                // the Int32 argument, and m_ct is set to the selected content type. Each control's
                // render and item context is then tied to the target list and that content type.
                var brirerelContext = (SPContext)spContext.Invoke(new object[] { this.Context, 0, this.TargetContext.List.ID, this.TargetContext.Web });
                currentItemField.SetValue(brirerelContext, targetContentType);

                DataRow row = dataSource.NewRow();

                // More workarounds - Rich Text is not supported in the UI for doc libraries
                SPFieldMultiLineText mlField = sharedField as SPFieldMultiLineText;
                if (mlField != null)
                {
                    // Only the in-memory field object is changed; nothing here calls Update, so
                    // the list's column definition is left as it is.
                    mlField.RichText = false;
                }

                // Generate the field control
                BaseFieldControl fieldControl = sharedField.FieldRenderingControl;
                fieldControl.ListId = this.TargetContext.List.ID;
                fieldControl.FieldName = sharedField.InternalName;
                // The ID is built from the internal name, so it is unique per row and identical on
                // every rebuild, which lets posted values bind back to the right control.
                fieldControl.ID = "FieldValue_" + sharedField.InternalName;
                fieldControl.ControlMode = SPControlMode.Edit;
                fieldControl.RenderContext = brirerelContext;
                fieldControl.ItemContext = brirerelContext;

                row["ID"] = sharedField.InternalName;
                row["Title"] = sharedField.Title;
                row["Description"] = sharedField.Description;
                row["Control"] = fieldControl;
                row["Required"] = sharedField.Required;

                // On postback no Value is set, because the control takes the posted input.
                // DateTimeField controls are switched to date-only in that case.
                if (this.Page.IsPostBack)
                {
                    DateTimeField dateField = fieldControl as DateTimeField;
                    if (dateField != null)
                    {
                        dateField.TimeOnly = false;
                        dateField.DateOnly = true;
                    }
                }
                else
                {
                    // The source column is matched by internal name first and then by title, so a
                    // target field can take a value from a source column with the same display
                    // name but a different internal name.
                    SPField nextField = entryItem.Fields.TryGetField(sharedField.InternalName);
                    if (nextField == null)
                        nextField = entryItem.Fields.TryGetField(sharedField.Title);

                    object valueToMap = null;
                    if (nextField != null)
                    {
                        try
                        {
                            // A failure while reading or mapping is only logged at debug level;
                            // the value stays null and the fallbacks below apply.
                            valueToMap = entryItem[nextField.Id];
                            if (valueToMap != null)
                                valueToMap = mapper.MapValue(nextField, sharedField, valueToMap);
                        }
                        catch (Exception ex)
                        {
                            Log.Debug(ex.Message, ex);
                        }
                    }

                    // Fallback order is the mapped source value, then the folder default matched
                    // case-insensitively on internal name, then the field's typed default. E.g.
                    // with no source value and a folder pair ("Region", "North"), the Region
                    // control is preset to "North".
                    if (valueToMap == null)
                    {
                        foreach (var defaultValue in targetMetadataDefaults)
                            if (sharedField.InternalName.Equals(defaultValue.First.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                valueToMap = defaultValue.Second;
                                break;
                            }
                    }

                    if (valueToMap == null)
                        valueToMap = sharedField.DefaultValueTyped;

                    row["Value"] = valueToMap;
                }

                dataSource.Rows.Add(row);
            }

            return dataSource;
        }

        private IEnumerable<SPField> GetSharedFields(SPListItem entryItem)
        {
            List<SPField> sharedFields = new List<SPField>();
            SPContentType sourceContentType = this.TargetContentType;
            // Walks the field links of the content type chosen in the drop-down. It skips
            // base-type, read-only, hidden, calculated and computed fields, and rich-text notes
            // unless they are required. A remaining field is kept when its link is required or not
            // hidden.
            foreach (SPFieldLink link in sourceContentType.FieldLinks)
            {
                SPField field = sourceContentType.Fields[link.Id];

                if (field.FromBaseType) continue;

                if (field.ReadOnlyField || field.Hidden) continue;

                if (field.Type == SPFieldType.Calculated || field.Type == SPFieldType.Computed) continue;

                if (field.Type == SPFieldType.Note)
                {
                    SPFieldMultiLineText multiline = (SPFieldMultiLineText)field;
                    if (multiline.RichText && !field.Required) continue;
                }

                if (link.Required || !link.Hidden)
                {
                    // ShowInEditForm is a nullable bool, so comparing it with false drops only an
                    // explicit false; a null setting counts as shown.
                    if (!link.Required && field.ShowInEditForm == false /* could also be null */) continue;

                    sharedFields.Add(field);
                }
            }

            return sharedFields;
        }

        private void InitalizeFileName(SPFile sourceFile)
        {
            string fileName = sourceFile.Name;
            string extension = "";
            // Splits at the last dot only when it isn't the first character. E.g. "plan.v2.docx"
            // gives "plan.v2" and ".docx", while ".config" or "readme" keep the whole name with an
            // empty extension.
            int lastDotIndex = fileName.LastIndexOf(".");
            if (lastDotIndex > 0)
            {
                extension = fileName.Substring(lastDotIndex);
                fileName = fileName.Substring(0, lastDotIndex);
            }

            // The extension goes into a label the user can't edit, and the validator and CopyMove
            // both append it to the typed name.
            this.FileName.Text = fileName;
            this.FileExtension.Text = extension;
        }

        private void InitalizeContentTypeRow(SPFile sourceFile)
        {
            this.Log.Debug("InitializeContentTypeRow");

            // Identify original content type of source file
            SPContentTypeId originalContentTypeId = sourceFile.Item.ContentTypeId;
            SPContentTypeId selectedContentTypeId = SPContentTypeId.Empty;

            SPContentTypeIdCollection allowedContentTypes = null;
            SPContentTypeIdCollection userAllowedContentTypes = new SPContentTypeIdCollection();

            // Get all explicitly allowed content types (other than those that are part of <ContentTypes> node),
            // i.e. just those from <AllowType> nodes 
            allowedContentTypes = this.TargetContext.Folder.GetAllowedContentTypes(true);

            if (allowedContentTypes != null)
            {
                // If folder has explicit content types defined (via <AllowType> nodes), filter these for compatibility with source file's content type
                // and transform allowed content types to best match content types available in the 
                // current list
                foreach (SPContentTypeId folderContentTypeId in allowedContentTypes)
                {
                    // BestMatch maps each folder id to the closest content type in the target
                    // list; an Empty result means no match, and that id is dropped.
                    SPContentTypeId currentContentType = this.TargetContext.List.ContentTypes.BestMatch(folderContentTypeId.ToString());
                    if (currentContentType != SPContentTypeId.Empty)
                    {
                        Log.Debug(string.Format("Allowed content type: {0}", currentContentType));
                        userAllowedContentTypes.Add(currentContentType);
                    }
                }
            }
            else
            {
                // No explicit content types are defined, so all content types from current list are allowed
                foreach (SPContentType folderContentType in this.TargetContext.List.ContentTypes)
                {
                    Log.Debug(string.Format("Candidate content type: {0},{1}", folderContentType.Name, folderContentType.Id));

                    userAllowedContentTypes.Add(folderContentType.Id);
                }
            }

            // Identify originally selected content type using query string

            if (!string.IsNullOrEmpty(this.RequestInformation.ContentType))
            {
                // mapped content type is passed to the dialog - use it
                selectedContentTypeId = new SPContentTypeId(RequestInformation.ContentType);

                Log.Debug(string.Format("Selected content type: {0}", selectedContentTypeId));
            }
            else
            {
                // With no content type passed in the request, the allowed id closest to the source
                // item's content type is preselected.
                selectedContentTypeId = userAllowedContentTypes.BestMatch(originalContentTypeId);

                Log.Debug(string.Format("Best matching content type: {0}", selectedContentTypeId));
            }


            // Iterate allowed content types, filtering out any that are not from the Document branch of the spectrum
            for (int i = 0; i < userAllowedContentTypes.Count; i++)
            {
                // Only ids under the built-in Document content type get an entry. If the selected
                // id is not among them, no entry is marked and the drop-down shows its first item.
                SPContentTypeId currentContentTypeId = userAllowedContentTypes[i];

                // Check if content type is derived (parent) from Document content type - we are not interested in others
                // as this is a Document Library.

                if (currentContentTypeId.IsChildOf(SPBuiltInContentTypeId.Document))
                {
                    SPContentType currentContentType = this.TargetContext.List.ContentTypes[currentContentTypeId];

                    Log.Debug(string.Format("Adding content type: {0},{1}", currentContentType.Name, currentContentType.Id));

                    // A valid document content type candidate has been found - add to content type drop-down
                    ListItem nextListItem =
                        new ListItem(currentContentType.Name, currentContentType.Id.ToString()) {
                            Selected = currentContentTypeId.Equals(selectedContentTypeId)
                        };
                    this.ContentTypeDropDown.Items.Add(nextListItem);

                    Log.Debug(string.Format("Added content type: {0},{1},{2}", nextListItem.Text, nextListItem.Value, nextListItem.Selected));
                }
            }
        }


        private void CopyMove()
        {
            BRIRERELContext brirerelContext = null;

            try
            {
                // This dialog expects an item transaction; the cast throws for any other
                // transaction type, and the exception reaches ContinueButtonClick's handler.
                CopyMoveItemTransaction transaction = (CopyMoveItemTransaction)CopyMoveOperationManager.GetTransaction(this.RequestInformation.Id);
                brirerelContext = this.CreateBRIRERELContext(transaction);

                BRIRERELUrl brirerelSourceUrl = new BRIRERELUrl(transaction.SourceUrl);
                SPFile sourceFile = brirerelContext.Web.GetFile(brirerelSourceUrl.CanonicalPath);
                SPListItem sourceItem = sourceFile.Item;

                // The folder is the target URL as it stands when it ends with "/", otherwise the
                // URL cut at its last slash. E.g. "/sites/a/Docs/old.docx" becomes
                // "/sites/a/Docs", which is then combined with the typed name and the extension.
                string targetFolderUrl = (transaction.TargetUrl.EndsWith("/")) ?
                    transaction.TargetUrl :
                    transaction.TargetUrl.Substring(0, transaction.TargetUrl.LastIndexOf("/"));

                // The single mapping has the form "sourceId:targetId", pairing the source item's
                // content type with the one chosen in the drop-down.
                string contentTypeMapping = sourceItem.ContentTypeId.ToString() + ":" + this.TargetContentType.Id.ToString();

                transaction.TargetUrl = Url.Combine(targetFolderUrl, this.FileName.Text + this.FileExtension.Text); ;
                transaction.OverrideFieldValues = this.GetFieldValues();
                transaction.EnforceRequiredFieldValues = false;
                transaction.ContentTypeMappings = new string[] { contentTypeMapping };

                // The updated transaction is stored back before the redirect, so it already
                // carries the new target, overrides and mapping when the progress dialog runs.
                CopyMoveOperationManager.SetTransaction(transaction, RequestInformation.Operation, true);

                this.RedirectTo(brirerelContext, "~site/~layouts/brirerel/ProgressDialog.aspx", RequestInformation);
            }
            finally
            {
                if (brirerelContext != null) brirerelContext.Dispose();
            }
        }
    }
}

namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Reflection;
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
    /// Create new folder web form.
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
    ///         <description>The URL to the library wherein to create the folder.</description>
    ///     </item>
    /// </list>
    /// </remarks>
    public class NewFolderDialog : DialogPage
    {
        /// <summary>"Location:" label control.</summary>
        protected Literal LocationLiteral;

        /// <summary>"Content Type:" label control.</summary>
        protected Literal ContentTypeLabelLiteral;

        /// <summary>"Name:" label control.</summary>
        protected Literal NameLabelLiteral;

        /// <summary>Content type drop down row control.</summary>
        protected HtmlControl ContentTypeRow;

        /// <summary>Content type drop down control.</summary>
        protected DropDownList ContentTypeDropDown;

        /// <summary>Folder name text box.</summary>
        protected TextBox NameTextBox;

        /// <summary>Name validator.</summary>
        protected CustomValidator NameValidator;

        /// <summary>Fields repeater control containing the input form controls for selecting required field values.</summary>
        protected Repeater FormRepeater;

        /// <summary>Create button control.</summary>
        protected Button CreateButton;

        /// <summary>Cancel button control.</summary>
        protected Button CancelButton;

        /// <summary>Instance of <see cref="BRIRERELContext"/>.</summary>
        private BRIRERELContext context;

        /// <summary>Instance of <see cref="Diagnostics.ILog"/>.</summary>
        private readonly Diagnostics.ILog log = Diagnostics.LogManager.GetLogger();

        /// <summary>
        /// Initializes a new instance of the <see cref="T:NewFolderDialog"/> class.
        /// </summary>
        public NewFolderDialog()
        {
            this.Init += this.PageInit;
            this.Load += this.PageLoad;
        }

        /// <summary>
        /// Initializes and populates the dialog's <c>ContentTypeDropDown</c> with content types that are valid for the
        /// current site context.
        /// </summary>
        /// <param name="context">Site context object.</param>
        protected virtual void InitializeContentTypeDropDown(BRIRERELContext context)
        {
            // Inside a document set, Folder types deeper than the direct children are left out
            // (see the third branch below).
            bool isDocSet = context.Folder.IsDocumentSetOrDocumentSetFolder();

            // initialize the content type drop down
            foreach (SPContentType type in context.List.ContentTypes)
            {
                if (!type.Hidden)
                {
                    bool include;
                    // Document Set types derive from Folder, so they must be ruled out before the
                    // Folder checks below would accept them.
                    if (type.Id.IsChildOf(SPBuiltInContentTypeId.DocumentSet))
                    {
                        include = false;
                    }
                    else if (type.Id.Parent.Equals(SPBuiltInContentTypeId.Folder))
                    {
                        // Direct children of Folder are offered only if the list allows folder
                        // creation.
                        include = context.List.EnableFolderCreation;
                    }
                    else if (type.Id.IsChildOf(SPBuiltInContentTypeId.Folder))
                    {
                        // Deeper descendants of Folder are offered only outside a document set.
                        include = !isDocSet;
                    }
                    else
                    {
                        include = false;
                    }

                    if (include)
                    {
                        ListItem item = new ListItem(type.Name, type.Id.ToString());
                        this.ContentTypeDropDown.Items.Add(item);
                    }
                }
            }

            // With nothing to offer, Create is disabled. PageLoad reads that flag and then skips
            // building the field form.
            if (this.ContentTypeDropDown.Items.Count == 0)
            {
                this.SetErrorStatus(Resources.Template("NewFolderDialog_NoContentTypes_Template", context.List.Title, context.List.GetUrl()));
                this.CreateButton.Enabled = false;
                return;
            }

            this.ContentTypeRow.Visible = this.ContentTypeDropDown.Items.Count > 1;
        }

        /// <summary>
        /// Creates the folder item in the list.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="folderName">Name of the new folder.</param>
        /// <param name="contentType">Type of the folder content.</param>
        /// <param name="formValues">Field values.</param>
        /// <returns>An instance of <see cref="SPListItem"/>.</returns>
        protected virtual SPListItem CreateFolder(BRIRERELContext context, string folderName, SPContentType contentType, Hashtable formValues)
        {
            this.log.Info("Creating folder '{0}' in '{1}'", folderName, Url.Combine(context.Web.Url, context.Folder.Url));
            SPListItem item = context.List.AddItem(context.Folder.ServerRelativeUrl, SPFileSystemObjectType.Folder, folderName);
            // The content type is set before the first Update so the folder is saved with the
            // chosen type.
            item["ContentTypeId"] = contentType.Id;
            item.Update();
            return item;
        }

        /// <summary>
        /// Event handler for the <c>CreateFolderDialog::PageInit</c> event.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void PageInit(object sender, EventArgs e)
        {
            this.NameValidator.ServerValidate += this.NameValidator_ServerValidate;
            this.FormRepeater.ItemDataBound += this.FormRepeater_ItemDataBound;
            this.CreateButton.Click += this.CreateButtonClick;
            this.CancelButton.Click += this.CancelButtonClick;
        }

        /// <summary>
        /// Processes the <c>CreateFolderDialog::PageLoad</c> event.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="eventArgs">Event arguments.</param>
        private void PageLoad(object sender, EventArgs eventArgs)
        {
            try
            {
                if (!this.Page.IsPostBack)
                {
                    this.PopulateControls();
                }

                // This runs on postbacks too. The click handlers read FormRepeater.DataSource,
                // which is not kept across requests, so the table and its field controls are
                // rebuilt every time before Click is raised.
                if (this.CreateButton.Enabled)
                {
                    this.FormRepeater.DataSource = this.GetFormFields(this.ContentType);
                    this.FormRepeater.DataBind();
                }
            }
            catch (Exception ex)
            {
                this.log.Error(ex.Message, ex);
                this.SetErrorStatus(ex);
            }
        }

        /// <summary>
        /// Validates the custom name validator.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="args">The <see cref="ServerValidateEventArgs"/> instance containing the event data.</param>
        private void NameValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            string value = args.Value;
            string message;
            if (!this.Context.Folder.ValidateNewFolder(value, out message))
            {
                this.NameValidator.ErrorMessage = message;
                args.IsValid = false;
            }
            else
            {
                this.NameValidator.ErrorMessage = string.Empty;
                args.IsValid = true;
            }
        }

        /// <summary>
        /// Handles the <c>Click</c> event of the <c>CreateButton</c> control.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void CreateButtonClick(object sender, EventArgs e)
        {
            try
            {
                if (this.Page.IsValid)
                {
                    // This must run before CreateFolder, which reads the control values. It folds
                    // the posted hour and minute into each date-time control.
                    this.PreUpdateDateTimeFieldValues();

                    SPFolder folder = this.CreateFolder();
                    string url = Url.Combine(this.Context.Web.Url, folder.Url);
                    this.RedirectToCallerUrl(url);
                }
            }
            catch (Exception ex)
            {
                this.SetErrorStatus(ex);
                this.log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Handles the <c>Click</c> event of the <c>CancelButton</c> control.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void CancelButtonClick(object sender, EventArgs e)
        {
            // Cancel passes a null Target back to the caller.
            this.RedirectToCallerUrl(null);
        }

        /// <summary>
        /// Handles the <c>ItemDataBound</c> event of the <c>FormRepeater</c> control.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void FormRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            Panel formFieldInput = (Panel)e.Item.FindControl("FormFieldInput");
            Literal formFieldDescription = (Literal)e.Item.FindControl("FormFieldDescription");

            DataRowView row = (DataRowView)e.Item.DataItem;
            object columnControl = row["Control"];
            object columnValue = row["Value"];

            // Unset DataRow cells hold DBNull.Value, not null, so both are checked.
            if (columnControl != null && columnControl != DBNull.Value)
            {
                BaseFieldControl bfc = (BaseFieldControl)columnControl;
                formFieldInput.Controls.Add(bfc);
                if (columnValue != null && columnValue != DBNull.Value)
                {
                    // The Value column is filled only on the first request, so on postback the
                    // control keeps its posted value.
                    bfc.Value = columnValue;
                }
            }

            object descValue = row["Description"];
            if (formFieldDescription != null && descValue != null && descValue != DBNull.Value)
            {
                // Encoded because a Literal writes its Text as raw markup.
                formFieldDescription.Text = SPHttpUtility.HtmlEncode(descValue.ToString());
            }
        }

        /// <summary>
        /// Gets the site context object based on the query string parameters.
        /// </summary>
        private BRIRERELContext Context
        {
            get
            {
                // Resolved once per page instance and cached, so the validator, the handlers and
                // the properties all share one SPWeb, list and folder.
                if (this.context == null)
                {
                    if (string.IsNullOrEmpty(this.Parameters.Target))
                    {
                        throw new CopyMoveException("Missing URL parameter Target");
                    }

                    SPSite site = SPContext.Current.Site;
                    SPWeb web = SPContext.Current.Web;
                    string serverRelativePath = this.Parameters.Target;
                    // Values starting with "http" (in any case) are treated as absolute and
                    // reduced to Url.CanonicalPath before the folder lookup.
                    if (serverRelativePath.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        Url url = new Url(serverRelativePath);
                        serverRelativePath = url.CanonicalPath;
                    }

                    var folder = web.GetFolder(serverRelativePath);
                    // The list is found through the folder's ParentListId.
                    var list = web.Lists[folder.ParentListId];
                    this.context = new BRIRERELContext(null, null, site, web, list, folder, null);
                }

                return this.context;
            }
        }

        /// <summary>
        /// Gets the content type currently selected from the ContentTypeDropDown list.
        /// </summary>
        private SPContentType ContentType
        {
            get
            {
                string id = this.ContentTypeDropDown.SelectedValue;
                SPContentTypeId bestMatch;
                // With no selection, for example before the drop-down is filled, the list's
                // closest match to Folder is used.
                if (string.IsNullOrEmpty(id))
                {
                    bestMatch = this.Context.List.ContentTypes.BestMatch(SPBuiltInContentTypeId.Folder);
                }
                else
                {
                    bestMatch = this.Context.List.ContentTypes.BestMatch(new SPContentTypeId(id));
                }

                // BestMatch maps the requested ID to the closest content type defined on the list,
                // and that list-level type is returned.
                return this.Context.List.ContentTypes[bestMatch];
            }
        }

        /// <summary>
        /// Creates the new folder.
        /// </summary>
        /// <returns>The new folder object.</returns>
        private SPFolder CreateFolder()
        {
            string folderName = this.NameTextBox.Text;
            Hashtable formValues = this.GetFolderFormValues();

            SPListItem item = this.CreateFolder(this.Context, folderName, this.ContentType, formValues);
            // SystemUpdate runs only if at least one field value actually changed.
            if (this.UpdateFolderItemFields(item, formValues))
            {
                // Use the system update method so the document won't be treated as edited by the user for the
                // OOTB document library doc set feature.
                item.SystemUpdate();
            }

            return item.Folder;
        }

        /// <summary>
        /// Populates the form controls.
        /// </summary>
        private void PopulateControls()
        {
            // make sure we have a context
            var context = this.Context;
            var web = context.Web;
            var list = context.List;
            if (list == null)
            {
                throw new ArgumentNullException("list", "List is null!");
            }

            // init web form controls
            this.LocationLiteral.Text = Url.Combine(web.Url, context.Folder.Url);
            // Labels use the list's display titles for the content type and file name fields, so
            // renamed columns appear under their own names.
            this.ContentTypeLabelLiteral.Text = list.Fields.GetFieldByInternalName("ContentType").Title;
            this.NameLabelLiteral.Text = list.Fields.GetFieldByInternalName("FileLeafRef").Title;

            // let the real page handle its specific stuff
            this.InitializeContentTypeDropDown(context);
            // This is set again after the virtual call, so an override that returns early still
            // gets the row hidden.
            this.ContentTypeRow.Visible = this.ContentTypeDropDown.Items.Count > 1;
        }

        /// <summary>
        /// Gets the fields and values from the selected content type to display in the dialog.
        /// </summary>
        /// <param name="contentType">The content type.</param>
        /// <returns>A DataTable instance representing the form fields data source.</returns>
        private DataTable GetFormFields(SPContentType contentType)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("ID", typeof(string));
            dt.Columns.Add("Title", typeof(string));
            dt.Columns.Add("Description", typeof(string));
            dt.Columns.Add("Control", typeof(BaseFieldControl));
            dt.Columns.Add("Value", typeof(object));
            dt.Columns.Add("Required", typeof(string));

            // simulate a list context for the fields created below
            FieldInfo fi = typeof(SPContext).GetField("m_ct", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

            foreach (SPFieldLink link in contentType.FieldLinks)
            {
                // Only editable, visible links whose field is not a file, computed or calculated
                // field get a form row.
                if (!link.Hidden && !link.ReadOnly && link.ShowInDisplayForm)
                {
                    SPField field = this.Context.List.Fields.TryGetField(link.Name);
                    if (field != null && !field.Hidden && !field.ReadOnlyField &&
                        field.Type != SPFieldType.File && field.Type != SPFieldType.Computed && field.Type != SPFieldType.Calculated)
                    {
                        // ShowInNewForm is nullable, and null counts as shown. A required link is
                        // shown whatever the setting.
                        if (field.ShowInNewForm != false || link.Required)
                        {
                            // form rendering control looks for this in the context
                            SPContext spContext = SPContext.GetContext(base.Context, 0, this.Context.List.ID, this.Context.Web);
                            // The selected content type is written into the non-public field m_ct
                            // of the context fetched for this list. The rendering controls below
                            // use that context.
                            fi.SetValue(spContext, contentType);

                            // set the display form partt
                            DataRow dr = dt.NewRow();

                            var fieldControl = field.FieldRenderingControl;
                            fieldControl.ListId = this.Context.List.ID;
                            fieldControl.FieldName = field.InternalName;
                            // The ID is derived from the internal name, so the control's UniqueID
                            // stays the same across postbacks. PreUpdateDateTimeFieldValues
                            // depends on this when it matches posted form keys.
                            fieldControl.ID = "FieldValue_" + field.InternalName;
                            fieldControl.ControlMode = SPControlMode.New;
                            fieldControl.RenderContext = spContext;
                            fieldControl.ItemContext = spContext;

                            dr["ID"] = field.InternalName;
                            dr["Title"] = field.Title;
                            dr["Description"] = field.Description;
                            dr["Control"] = fieldControl;

                            // bind the labels and data types
                            if (field.Required || link.Required)
                            {
                                // Raw HTML is stored here, so the template must render this column
                                // without encoding.
                                dr["Required"] = "<span class=\"ms-formvalidation\">*</span>";
                            }

                            // get any passed-in values
                            if (!this.Page.IsPostBack)
                            {
                                // Field defaults are applied only on the first request.
                                dr["Value"] = field.DefaultValueTyped;
                            }
                            else
                            {
                                DateTimeField dtf = fieldControl as DateTimeField;
                                if (dtf != null)
                                {
                                    // On postback, date-time controls are switched to date-only.
                                    // The time part is then added from the posted hour and minute
                                    // fields.
                                    dtf.TimeOnly = false;
                                    dtf.DateOnly = true;
                                }
                            }

                            dt.Rows.Add(dr);
                        }
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Adds the posted hour and minute values to the date and time field values.
        /// </summary>
        private void PreUpdateDateTimeFieldValues()
        {
            // The DataSource is the table built in PageLoad for this request.
            foreach (DataRow dr in ((DataTable)this.FormRepeater.DataSource).Rows)
            {
                DateTimeField field = dr["Control"] as DateTimeField;
                if (field != null && field.Value != null)
                {
                    string key = (string)dr["ID"];
                    SPFieldDateTime spField = this.Context.List.Fields.TryGetField(key) as SPFieldDateTime;
                    // Date-only fields keep their value unchanged.
                    if (spField != null && spField.DisplayFormat != SPDateTimeFieldFormatType.DateOnly)
                    {
                        DateTime dateValue = (DateTime)field.Value;
                        foreach (string formField in this.Page.Request.Form.AllKeys)
                        {
                            // Each posted key that starts with the control's UniqueID and ends in
                            // "Hours" or "Minutes" contributes to the time.
                            if (formField.StartsWith(field.UniqueID))
                            {
                                var formValue = this.Page.Request.Form[formField];
                                if (!string.IsNullOrEmpty(formValue))
                                {
                                    if (formField.EndsWith("Hours"))
                                    {
                                        string hourFormValue;
                                        if (formValue.EndsWith(":"))
                                        {
                                            // A trailing colon is stripped, so "13:" becomes "13".
                                            hourFormValue = formValue = formValue.Substring(0, formValue.Length - 1);
                                        }
                                        else
                                        {
                                            hourFormValue = formValue;
                                        }

                                        int hours;
                                        if (!int.TryParse(hourFormValue, out hours))
                                        {
                                            // A non-numeric hour such as "1 PM" is parsed as a
                                            // time with the current culture, and its Hour (13) is
                                            // used.
                                            hours = DateTime.Parse(hourFormValue).Hour;
                                        }
                                        // The control is date-only, so its value is that day's
                                        // date. Adding hour 13 and minute 30 gives 13:30 on that
                                        // day.
                                        dateValue = dateValue.AddHours(hours);
                                    }
                                    else if (formField.EndsWith("Minutes"))
                                    {
                                        dateValue = dateValue.AddMinutes(int.Parse(formValue));
                                    }
                                }
                            }
                        }

                        // DateOnly is turned off before assigning the value so the added time is
                        // not dropped.
                        field.DateOnly = false;
                        field.Value = dateValue;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the form values entered by user from the repeater datasource.
        /// </summary>
        /// <returns>Hashtable containing the form's field values.</returns>
        private Hashtable GetFolderFormValues()
        {
            Hashtable ht = new Hashtable();

            foreach (DataRow dr in ((DataTable)this.FormRepeater.DataSource).Rows)
            {
                string key = (string)dr["ID"];
                object value = ((BaseFieldControl)dr["Control"]).Value;
                // Null values are left out, so fields left empty are never written to the item.
                if (value != null)
                {
                    ht.Add(key, value);
                    if (value != null)
                    {
                        this.log.Debug("Form folder field: {0}={1} ({2})", key, value, value.GetType().FullName);
                    }
                    else
                    {
                        this.log.Debug("Form folder field: {0}=NULL", key);
                    }
                }
            }

            return ht;
        }

        /// <summary>
        /// Updates the folder item fields.
        /// </summary>
        /// <param name="folderItem">The folder item.</param>
        /// <param name="values">The hashtable holding the field names and values to update.</param>
        private bool UpdateFolderItemFields(SPListItem folderItem, Hashtable values)
        {
            bool updateFolder = false;

            foreach (DictionaryEntry value in values)
            {
                string name = value.Key.ToString();
                object v = value.Value;
                try
                {
                    object itemValue = folderItem[name];
                    // Only values that differ from the item's current value are written, and only
                    // then is the item flagged for update.
                    if (itemValue == null && v == null)
                    {
                        continue;
                    }
                    else if (itemValue != null && itemValue.Equals(v))
                    {
                        continue;
                    }

                    folderItem[name] = v;
                    updateFolder = true;
                }
                catch (ArgumentException ex)
                {
                    // A field that cannot be set is logged, and the loop goes on with the
                    // remaining fields.
                    this.log.Warn("Error updating folder item field '{0}' with the value '{1}'", ex, name, v);
                }
                catch (SPException ex)
                {
                    this.log.Warn("Error updating folder item field '{0}' with the value '{1}'", ex, name, v);
                }
            }

            return updateFolder;
        }

        /// <summary>
        /// Redirects to caller URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        private void RedirectToCallerUrl(string url)
        {
            var source = this.Parameters.ReturnUrl;
            // ReturnUrl is cleared so it is not carried into the redirect. Target then carries the
            // new folder's URL, or null on cancel.
            this.Parameters.ReturnUrl = null;
            this.Parameters.Target = url;
            this.RedirectTo(source, this.Parameters);
        }
    }
}

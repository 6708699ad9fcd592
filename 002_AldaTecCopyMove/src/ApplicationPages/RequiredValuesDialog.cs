/*
 * Builds a dialog page that collects values for the required fields of a copy/move target list,
 * stores them on the pending transaction and then redirects back. On every Load, the internal
 * names in State.RequiredFields become a DataTable of SharePoint field controls. The repeater
 * binds that table and places each control into its item's input panel. Before rendering, date
 * controls get their picker frame URL rewritten. When Continue is clicked on a valid page,
 * date-time values are first rebuilt from the posted hour and minute inputs, then each control
 * value is written as "name=value" onto the transaction, which is saved before the user is sent to
 * the stored return URL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using AldaTec.Platform.Extensions;

namespace AldaTec.CopyMove.ApplicationPages
{
    public class RequiredValuesDialog : DialogPage
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RequiredValuesDialog"/> class.
        /// </summary>
        public RequiredValuesDialog()
        {
            // Handlers are attached in the constructor so they run in page lifecycle order; Init
            // must wire the repeater and button events before Load binds the repeater.
            this.Init += this.PageInit;
            this.Load += this.PageLoad;
            this.PreRender += this.PagePreRender;
        }

        #endregion

        #region Constants

        private const string CONTROL_COLUMN_NAME = "Control";

        private const string DESCRIPTION_COLUMN_NAME = "Description";

        private const string ID_COLUMN_NAME = "ID";

        /// <summary>
        /// Separates the internal name from the value in each entry built by
        /// GetRequiredFieldValues, for example "Status=Draft".
        /// </summary>
        private const char SEPARATOR_CHAR = '=';

        private const string TITLE_COLUMN_NAME = "Title";

        private const string VALUE_COLUMN_NAME = "Value";

        #endregion

        #region  Fields.NonPublic

        /// <summary>
        /// Its DataSource holds the DataTable built in PageLoad, which PreRender,
        /// SaveDateTimeValues and GetRequiredFieldValues read back to reach the field controls.
        /// </summary>
        protected Repeater FormRepeater;

        #endregion

        #region  Fields.Private

        private readonly AldaTec.Diagnostics.ILog MyLog =
            AldaTec.Diagnostics.LogManager.GetLogger();

        /// <summary>
        /// Filled lazily by PageContext on first access and reused for the rest of the request.
        /// </summary>
        private AldaTec.Platform.BRIRERELContext myPageContext;

        protected Button ContinueButton;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the active SharePoint Page context.
        /// </summary>
        /// <value>The active SharePoint Page context.</value>
        private AldaTec.Platform.BRIRERELContext PageContext
        {
            get
            {
                // On first access the transaction's TargetUrl is resolved to a folder of the
                // current web, and that folder's parent list becomes the list the dialog works
                // against.
                if (this.myPageContext == null)
                {
                    AldaTec.Platform.BRIRERELUrl spUrl = new AldaTec.Platform.BRIRERELUrl(
                        CopyMoveOperationManager.GetTransaction(this.State.Id).TargetUrl);
                    SPSite spSite = SPContext.Current.Site;
                    SPWeb spWeb = SPContext.Current.Web;
                    SPFolder spFolder = spWeb.GetFolder(spUrl.CanonicalPath);
                    SPList spList = spWeb.Lists[spFolder.ParentListId];

                    // Only the site, web, list and folder are supplied; the other arguments are
                    // passed as null.
                    this.myPageContext = new AldaTec.Platform.BRIRERELContext(null, null, spSite, spWeb, spList, spFolder, null);
                }

                return this.myPageContext;
            }
        }

        #endregion

        #region  Methods.NonPublic

        /// <param name="requiredFieldsInternalNames">
        /// The required fields internal names.
        /// </param>
        /// <returns>
        /// Data table with required fields data.
        /// </returns>
        private DataTable CreateRequiredFieldsDataSource(IEnumerable<string> requiredFieldsInternalNames)
        {
            DataTable dataTable = new DataTable();

            dataTable.Columns.Add(ID_COLUMN_NAME, typeof(string));
            dataTable.Columns.Add(TITLE_COLUMN_NAME, typeof(string));
            dataTable.Columns.Add(DESCRIPTION_COLUMN_NAME, typeof(string));
            dataTable.Columns.Add(CONTROL_COLUMN_NAME, typeof(BaseFieldControl));
            // The Value column is typed object because field default values differ in type from
            // field to field.
            dataTable.Columns.Add(VALUE_COLUMN_NAME, typeof(object));

            // Reflection reads the non-public field named m_ct and a non-public constructor taking
            // HttpContext, int, Guid and SPWeb, so that a separate SPContext can be created for
            // each field.
            FieldInfo spContextField = typeof(SPContext).GetField(
                "m_ct",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            ConstructorInfo spContextConstructor = typeof(SPContext).GetConstructor(
                BindingFlags.Instance | BindingFlags.NonPublic,
                null,
                new Type[]
                    {
                        typeof(HttpContext), typeof(int),
                        typeof(Guid), typeof(SPWeb)
                    },
                null);
            foreach (string fieldInternalName in requiredFieldsInternalNames)
            {
                // A new context is built for each field with 0 as the int argument and the target
                // list ID and web, so each control renders against its own context rather than
                // SPContext.Current.
                SPContext fieldContext = (SPContext)spContextConstructor.Invoke(
                    new object[]
                        {
                            this.Context, 0, this.PageContext.List.ID,
                            this.PageContext.Web
                        });

                // The first list content type that contains the field is written into that
                // context's m_ct field; if no content type has it, the context is left as
                // constructed.
                foreach (SPContentType contentType in this.PageContext.List.ContentTypes)
                {
                    if (contentType.Fields.TryGetField(fieldInternalName) != null)
                    {
                        spContextField.SetValue(fieldContext, contentType);
                        break;
                    }
                }

                DataRow dataRow = dataTable.NewRow();
                SPField spField = this.PageContext.List.Fields.TryGetField(fieldInternalName);
                // Names not found in the list's fields yield no row, so the table can hold fewer
                // rows than names requested.
                if (spField != null)
                {
                    BaseFieldControl fieldControl = spField.FieldRenderingControl;

                    fieldControl.ListId = this.PageContext.List.ID;
                    fieldControl.FieldName = spField.InternalName;
                    // The ID is derived from the internal name, for example
                    // "RequiredFieldValue_Status", so the rebuilt control gets the same ID on
                    // every request.
                    fieldControl.ID = "RequiredFieldValue_" + spField.InternalName;
                    fieldControl.ControlMode = SPControlMode.New;
                    fieldControl.RenderContext = fieldContext;
                    fieldControl.ItemContext = fieldContext;

                    dataRow[ID_COLUMN_NAME] = fieldInternalName;
                    dataRow[TITLE_COLUMN_NAME] = spField.Title;
                    dataRow[DESCRIPTION_COLUMN_NAME] = spField.Description;
                    dataRow[CONTROL_COLUMN_NAME] = fieldControl;
                    // Defaults are supplied only on the first request; on postback Value stays
                    // DBNull, so ItemDataBound does not overwrite the control's value.
                    if (!this.Page.IsPostBack)
                    {
                        dataRow[VALUE_COLUMN_NAME] = spField.DefaultValueTyped;
                    }
                    else
                    {
                        // NOTE: Fix bug where time is still shown.

                        if (fieldControl is DateTimeField)
                        {
                            DateTimeField dateTimeField = fieldControl as DateTimeField;
                            if (dateTimeField != null)
                            {
                                dateTimeField.TimeOnly = false;
                                dateTimeField.DateOnly = true;
                            }
                        }
                    }

                    dataTable.Rows.Add(dataRow);
                }
            }

            return dataTable;
        }

        private void PageInit(object sender, EventArgs e)
        {
            this.FormRepeater.ItemDataBound += this.FormRepeater_ItemDataBound;
            this.ContinueButton.Click += this.ContinueButtonClick;
        }

        private void PageLoad(object sender, EventArgs eventArgs)
        {
            try
            {
                // The table and its controls are rebuilt on every request, postbacks included, so
                // the Continue click handler, which fires after Load, finds the bound controls.
                this.FormRepeater.DataSource = this.CreateRequiredFieldsDataSource(this.State.RequiredFields);
                this.FormRepeater.DataBind();
            }
            catch (Exception exception)
            {
                this.MyLog.Error(exception.Message, exception);
                // The error is logged and then rethrown, so the page request fails.
                throw;
            }
        }

        private void PagePreRender(object sender, EventArgs e)
        {
            // NOTE: Fix bug where date picker URL is incorrect.

            foreach (DataRow dataRow in ((DataTable)this.FormRepeater.DataSource).Rows)
            {
                // Only rows whose control is a DateTimeField are touched.
                DateTimeField dateTimeField = dataRow[CONTROL_COLUMN_NAME] as DateTimeField;
                if (dateTimeField != null)
                {
                    // The inner control with ID "DateTimeField" is looked up in the field's
                    // template container, and "iframe.aspx" in its picker URL is replaced with
                    // "BRIREREL/DatePickerFrame.aspx".
                    DateTimeControl dateTimeControl = (DateTimeControl)dateTimeField.TemplateContainer.FindControl("DateTimeField");
                    if (dateTimeControl != null)
                    {
                        dateTimeControl.DatePickerFrameUrl = dateTimeControl.DatePickerFrameUrl.Replace(
                            "iframe.aspx",
                            "BRIREREL/DatePickerFrame.aspx");
                    }
                }
            }
        }

        private void FormRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // The item template must contain a Panel named "FormFieldInput", because it is used
            // without a null check; the description literal is optional.
            Panel formFieldInput = (Panel)e.Item.FindControl("FormFieldInput");
            Literal formFieldDescription = (Literal)e.Item.FindControl("FormFieldDescription");
            DataRowView dataRowView = (DataRowView)e.Item.DataItem;

            object control = dataRowView[CONTROL_COLUMN_NAME];
            object value = dataRowView[VALUE_COLUMN_NAME];

            if (control != null && control != DBNull.Value)
            {
                BaseFieldControl fieldControl = (BaseFieldControl)control;
                formFieldInput.Controls.Add(fieldControl);
                // A value is only present on the first request, so on postbacks the control keeps
                // its own value.
                if (value != null && value != DBNull.Value)
                {
                    fieldControl.Value = value;
                }
            }

            object description = dataRowView[DESCRIPTION_COLUMN_NAME];
            if (formFieldDescription != null && description != null && description != DBNull.Value)
            {
                // The description is HTML-encoded before it is written into the literal.
                formFieldDescription.Text = HttpUtility.HtmlEncode(description.ToString());
            }
        }

        private void ContinueButtonClick(object sender, EventArgs e)
        {
            try
            {
                // If validation fails, nothing is saved and the dialog renders again.
                if (this.Page.IsValid)
                {
                    // This must run before GetRequiredFieldValues, because it writes the combined
                    // date and time into the controls that are then serialized.
                    this.SaveDateTimeValues();

                    // The transaction is fetched again and cast to CopyMoveItemTransaction so its
                    // DefaultFieldValues can be set.
                    CopyMoveItemTransaction state = (CopyMoveItemTransaction)CopyMoveOperationManager.GetTransaction(this.State.Id);

                    state.DefaultFieldValues = this.GetRequiredFieldValues();
                    CopyMoveOperationManager.SetTransaction(state, this.State.Operation, true);

                    // The return URL is copied first, because ReturnUrl and RequiredFields are
                    // cleared on State before State is passed along in the redirect.
                    string callback = this.State.ReturnUrl;
                    this.State.ReturnUrl = null;
                    this.State.RequiredFields = null;
                    this.RedirectTo(callback, this.State);
                }
            }
            catch (Exception exception)
            {
                // Errors are shown on the page and logged but not rethrown, so the user stays on
                // the dialog.
                this.SetErrorStatus(exception);

                this.MyLog.Error(exception.Message, exception);
            }
        }

        /// <summary>
        /// Returns one "name=value" string for each row whose control has a non-null Value; rows
        /// with a null Value are left out.
        /// </summary>
        private string[] GetRequiredFieldValues()
        {
            AldaTec.Collections.StringList fieldsDefaultValues = new AldaTec.Collections.StringList();

            foreach (DataRow dataRow in ((DataTable)this.FormRepeater.DataSource).Rows)
            {
                string fieldInternalName = (string)dataRow[ID_COLUMN_NAME];
                BaseFieldControl fieldControl = (BaseFieldControl)dataRow[CONTROL_COLUMN_NAME];

                if (fieldControl.Value != null)
                {
                    string fieldValue = fieldControl.Value.ToString();
                    if (fieldControl is DateTimeField)
                    {
                        // Dates use the sortable "s" pattern, yyyy-MM-ddTHH:mm:ss, instead of
                        // culture-dependent ToString output.
                        fieldValue = ((DateTime)fieldControl.Value).ToString("s");
                    }
                    else if (fieldControl is BusinessDataFieldControl)
                    {
                        // For business data fields, the first posted key that contains the
                        // internal name and ends with "HiddenEntityKey" is appended after ";#",
                        // giving "displayValue;#entityKey".
                        foreach (string key in this.Page.Request.Form.AllKeys)
                        {
                            if (key.Contains(fieldInternalName) && key.EndsWith("HiddenEntityKey"))
                            {
                                fieldValue += ";#";
                                fieldValue += this.Page.Request.Form[key];
                                break;
                            }
                        }
                    }

                    fieldsDefaultValues.Add(fieldInternalName + SEPARATOR_CHAR + fieldValue);

                    if (fieldValue != null)
                    {
                        this.MyLog.Debug("Required field input: {0}={1}", fieldInternalName, fieldValue);
                    }
                    else
                    {
                        this.MyLog.Debug("Required field input: {0}=NULL", fieldInternalName);
                    }
                }
            }

            return fieldsDefaultValues.ToArray();
        }

        /// <summary>
        /// Handles DateTime fields values - sets time if hours or minutes fields are present.
        /// </summary>
        private void SaveDateTimeValues()
        {
            // The target list is resolved here from the transaction's TargetUrl path through
            // GetList, separately from PageContext.
            CopyMoveTransaction state = CopyMoveOperationManager.GetTransaction(this.State.Id);
            SPList targetList = SPContext.Current.Web.GetList(new AldaTec.Platform.BRIRERELUrl(state.TargetUrl).Path);
            foreach (DataRow dataRow in ((DataTable)this.FormRepeater.DataSource).Rows)
            {
                DateTimeField dateTimeField = dataRow[CONTROL_COLUMN_NAME] as DateTimeField;
                if (dateTimeField != null && dateTimeField.Value != null)
                {
                    string fieldInternalName = (string)dataRow[ID_COLUMN_NAME];
                    SPFieldDateTime targetListTimeField = targetList.Fields.TryGetField(fieldInternalName) as SPFieldDateTime;
                    // Time is added only when the target column is not displayed as date-only.
                    if (targetListTimeField != null && targetListTimeField.DisplayFormat != SPDateTimeFieldFormatType.DateOnly)
                    {
                        // The control's date value is the base, and the hours and minutes from
                        // posted inputs whose key starts with the control's UniqueID are added to
                        // it.
                        DateTime valueDateTime = (DateTime)dateTimeField.Value;

                        foreach (string key in this.Page.Request.Form.AllKeys)
                        {
                            if (key.StartsWith(dateTimeField.UniqueID))
                            {
                                string dateTimeFieldKeyValue = this.Page.Request.Form[key];
                                if (!string.IsNullOrEmpty(dateTimeFieldKeyValue))
                                {
                                    if (key.EndsWith("Hours"))
                                    {
                                        // NOTE: Fixed bug where "1:00PM" was parsed as 1:00 AM, fix is to remove ":" from end of hours.

                                        string hoursText;
                                        // A trailing colon is trimmed: "13:" becomes "13", which
                                        // parses as an integer and adds 13 hours.
                                        if (dateTimeFieldKeyValue.EndsWith(":"))
                                        {
                                            hoursText = dateTimeFieldKeyValue = dateTimeFieldKeyValue.Substring(0, dateTimeFieldKeyValue.Length - 1);
                                        }
                                        else
                                        {
                                            hoursText = dateTimeFieldKeyValue;
                                        }

                                        int hours;
                                        // Text that is not a plain integer is parsed with
                                        // DateTime.Parse, and only its Hour is used.
                                        if (!int.TryParse(hoursText, out hours))
                                        {
                                            hours = DateTime.Parse(hoursText).Hour;
                                        }
                                        valueDateTime = valueDateTime.AddHours(hours);
                                    }
                                    else if (key.EndsWith("Minutes"))
                                    {
                                        // Minutes go through int.Parse, so non-numeric text
                                        // throws, and ContinueButtonClick catches it and reports
                                        // the error.
                                        valueDateTime = valueDateTime.AddMinutes(int.Parse(dateTimeFieldKeyValue));
                                    }
                                }
                            }
                        }

                        // DateOnly is cleared before assigning the value so that the control keeps
                        // the time part.
                        dateTimeField.DateOnly = false;
                        dateTimeField.Value = valueDateTime;
                    }
                }
            }
        }

        #endregion
    }
}

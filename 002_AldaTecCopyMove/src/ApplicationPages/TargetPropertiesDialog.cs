namespace AldaTec.CopyMove.ApplicationPages {
    using System;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebControls;
    using AldaTec.Collections;
    using AldaTec.Diagnostics;
    using AldaTec.Platform;
    using AldaTec.Platform.Extensions;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Provides the base class for configuring target properties before completing a 'Copy' or 'Move' operation.
    /// </summary>
    public abstract class TargetPropertiesDialog : DialogPage {
        #region Fields

        private readonly ILog log = LogManager.GetLogger();

        private BRIRERELContext context;

        /// <summary>
        /// The repeater showing the list item's form fields that can be edited.
        /// </summary>
        protected Repeater FormRepeater;

        protected Button ContinueButton;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetPropertiesDialog"/> class.
        /// </summary>
        protected TargetPropertiesDialog() {
            this.Init += this.PageInit;
            this.PreRender += this.PagePreRender;
        }

        #region Properties

        private ILog Log {
            get { return this.log; }
        }
        #endregion

        #region Event Handling

        private void PageInit(object sender, EventArgs e) {
            // The handler is attached in Init so it is in place before the repeater is data-bound,
            // which happens outside this class.
            this.FormRepeater.ItemDataBound += this.FormRepeater_ItemDataBound;
        }

        /// <summary>
        /// Field values are bound in PreRender, after postback handling, so the data table must
        /// already be the repeater's data source by then.
        /// </summary>
        private void PagePreRender(object sender, EventArgs e) {
            try {
                this.BindFormFieldValues();
            }
            catch (Exception ex) {
                // Failures are shown in the dialog and logged instead of being thrown, so the page
                // still renders.
                this.SetErrorStatus(ex);

                this.Log.Error(ex.Message, ex);
            }
        }

        private void FormRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e) {
            DataRowView row = (DataRowView)e.Item.DataItem;
            // Read before the try block so the catch can name the field that failed.
            string fieldName = (string)row["ID"];

            try {
                Panel formFieldInput = (Panel)e.Item.FindControl("FormFieldInput");
                Literal formFieldTitle = (Literal)e.Item.FindControl("FormFieldTitle");
                Literal formFieldDescription = (Literal)e.Item.FindControl("FormFieldDescription");

                object field = row["Control"];
                object fieldValue = row["Value"];
                // A row may have no control, so DBNull is checked as well as null.
                if (field != null && !DBNull.Value.Equals(field)) {
                    BaseFieldControl baseFieldControl = (BaseFieldControl)field;
                    formFieldInput.Controls.Add(baseFieldControl);
                    if (fieldValue != null && !DBNull.Value.Equals(fieldValue)) {
                        baseFieldControl.Value = fieldValue;
                    }
                }

                object title = row["Title"];
                if (formFieldTitle != null && title != null && !DBNull.Value.Equals(title)) {
                    formFieldTitle.Text = title.ToString();
                    object required = row["Required"];
                    // The asterisk is appended only when the Required column is true, and only
                    // when a title exists to append it to.
                    if (required != null && !DBNull.Value.Equals(required) && (bool)required) {
                        formFieldTitle.Text += " <span class=\"ms-formvalidation\">*</span>";
                    }
                }

                object description = row["Description"];
                if (formFieldDescription != null && description != null && !DBNull.Value.Equals(description)) {
                    formFieldDescription.Text = "<span class=\"ms-metadata\">" + SPHttpUtility.HtmlEncode(description.ToString()) + "</span>";
                }
            }
            catch (Exception ex) {
                // A failure on one field is logged and skipped, so the other fields still render.
                this.Log.Error("Error binding the field '" + fieldName + "'", ex);
            }
        }
        #endregion

        #region Target Context

        /// <summary>
        /// Gets the <see cref="BRIRERELContext"/> of the destination.
        /// </summary>
        protected BRIRERELContext TargetContext {
            // The context is built once per page instance and reused by every later caller.
            get {
                if (this.context == null) {
                    this.context = this.CreateTargetContext();
                }

                return this.context;
            }
        }

        private BRIRERELContext CreateTargetContext() {
            CopyMoveTransaction transaction = CopyMoveOperationManager.GetTransaction(this.TransactionInfo.Id);

            this.Log.Debug("Creating target context for the destination folder '" + transaction.TargetUrl + "'");

            // HACK: As of SharePoint RTM any reference to the SPWeb associated with the target context will return an invalid reference.
            // The Web.ServerRelativeUrl will be an empty string, for instance.
            BRIRERELUrl url = new BRIRERELUrl(transaction.TargetUrl);
            // The current request's site and web are used rather than ones opened from the target
            // URL, because of the problem described above.
            SPSite site = SPContext.Current.Site;

            SPWeb web = SPContext.Current.Web;
            
            SPFolder folder = web.GetFolder(url.CanonicalPath);
            // The folder's parent list gives the destination list whose field definitions are read
            // later.
            SPList list = web.Lists[folder.ParentListId];

            return new BRIRERELContext(null, null, site, web, list, folder, null);
        }
        #endregion

        #region Form Values

        /// <summary>
        /// Gets the form values specified in the query string of the Target Properties dialog.
        /// </summary>
        /// 
        /// <returns>
        /// The form values, where each item is a value field consisting of the field name and the field value.
        /// </returns>
        protected string[] GetFieldValues() {
            StringList values = new StringList();

            // The repeater's DataSource must still be the DataTable here; every row must hold a
            // BaseFieldControl in "Control", or the cast or the Value access fails.
            foreach (DataRow row in ((DataTable)this.FormRepeater.DataSource).Rows) {
                string fieldValue = string.Empty;
                string fieldName = (string)row["ID"];
                BaseFieldControl field = (BaseFieldControl)row["Control"];
                if (field.Value != null) {
                    fieldValue = field.Value.ToString().Trim();

                    if (fieldValue.Length > 0) {
                        if (field is DateTimeField) {
                            // HACK: Workaround for the SharePoint's FormatDate issue for the LocalTimeZone Offset: SharePoint
                            // produces the CurrentCulture version of the date string without considering the impact of the time zone
                            // (e.g. "1/1/2009 11:00 AM" vs. "1/1/2009 11:00 PM"), but we need the TimeZone-neutral universal version
                            // of the date string (e.g. 1/1/2009 11:00 PM", which is determined by considering the TimeZone
                            // and converting the value to UTC.
                            DateTime universalTime = (DateTime)field.Value;
                            // The result is formatted with the sortable "s" pattern, for example
                            // 2009-01-01T23:00:00, which does not depend on culture.
                            universalTime = BRIRERELHelper.LocalTimeToUTC(this.TargetContext.Web, universalTime);
                            fieldValue = universalTime.ToString("s");
                        }
                        else if (field is BusinessDataFieldControl) {
                            // The entity key is taken from the first posted key that contains the
                            // field name and ends with "HiddenEntityKey", and is appended after
                            // ";#".
                            foreach (string key in Page.Request.Form.AllKeys) {
                                if (key.Contains(fieldName) && key.EndsWith("HiddenEntityKey")) {
                                    fieldValue += ";#";
                                    fieldValue += Page.Request.Form[key];
                                    break;
                                }
                            }
                        }
                    }
                    else if (field is NoteField) {
                        // HACK: We run into issues when an empty RichText ("Multiple lines of text") field is passed.
                        // It gets saved with some HTML residue instead of an empty value.
                        // To avoid that, we need to give priority to the field in the request form only and ignore
                        // the hidden field since that's where it keeps the double-empty value.
                        string keyPrefix = "FieldValue_" + fieldName + "$";

                        // Only runs for an empty NoteField value; an empty value for any other
                        // field type is kept as empty.
                        foreach (string key in Page.Request.Form.AllKeys) {
                            if (key.Contains(keyPrefix) && key.EndsWith("TextField_spSave")) {
                                fieldValue = Page.Request.Form[key];
                                break;
                            }
                        }
                    }
                }

                // Each entry has the form "name=value", for example "Title=Report". A null control
                // value gives "Title=".
                values.Add(fieldName + "=" + fieldValue);

                this.Log.Debug("Field input: " + fieldName + "=" + fieldValue);
            }

            return values.ToArray();
        }
        #endregion

        #region Data Binding

        /// <summary>
        /// Workaround to deal with the "inablity to clear a date time control value" bug in SharePoint.
        /// </summary>
        protected void WorkaroundDateTimeFieldError() {
            // Only DateTimeField controls with a value and a destination field that is not
            // DateOnly are rebuilt from the raw posted segments.
            foreach (DataRow row in ((DataTable)this.FormRepeater.DataSource).Rows) {
                DateTimeField field = row["Control"] as DateTimeField;
                if (field != null && field.Value != null) {
                    // Parse only if needed

                    // Get the actual type
                    string fieldName = (string)row["ID"];
                    SPFieldDateTime actualField = this.TargetContext.List.Fields.TryGetField(fieldName) as SPFieldDateTime;

                    // Date-only fields are left untouched because their posts carry no Hours or
                    // Minutes segments.
                    if (actualField != null && actualField.DisplayFormat != SPDateTimeFieldFormatType.DateOnly) {
                        // We determine the DateOnly for each individual value, instead of once for all fields
                        // This is a workaround for the datetime Controls who don't handle very well the FldType.StringToSchemaDate 
                        // When trying to set a date-only property
                        field.DateOnly = false;

                        string dateString = null;
                        string hoursString = null;
                        string minutesString = null;

                        foreach (string key in Page.Request.Form.AllKeys) {
                            // Posted keys are matched by the control's UniqueID prefix and then by
                            // the segment suffix.
                            if (key.StartsWith(field.UniqueID)) {
                                string value = Page.Request.Form[key];

                                // When the date only property is used, the record doesn't have the segmeented controls Hours, Minutes, etc
                                if (!string.IsNullOrEmpty(value)) {
                                    if (key.EndsWith("Date")) {
                                        dateString = value;
                                    }
                                    else if (key.EndsWith("Hours")) {
                                        hoursString = value;
                                    }
                                    else if (key.EndsWith("Minutes")) {
                                        minutesString = value;
                                    }
                                }
                            }
                        }

                        // All three segments must be present; otherwise the value the control
                        // already holds is kept.
                        if (dateString != null && hoursString != null && minutesString != null) {
                            string compiledTime;

                            if (hoursString.Contains(" ")) {
                                // time of day present
                                int dayMarkerStart = hoursString.IndexOf(" ");
                                // The minutes go before the day marker, for example "11 PM" with
                                // minutes "30" becomes "11:30 PM".
                                compiledTime = hoursString.Insert(dayMarkerStart, ":" + minutesString);
                            }
                            else if (hoursString.EndsWith(":")) {
                                // time of day not present
                                compiledTime = hoursString + minutesString;
                            }
                            else {
                                // time of day not present
                                compiledTime = hoursString + ":" + minutesString;
                            }

                            string culletedDateTimeString = dateString + " " + compiledTime;
                            CultureInfo locale = this.TargetContext.Web.Locale;

                            string debugMessage = string.Format("Parsing the DateTime string '{0}' with {1} format", culletedDateTimeString, locale);
                            try {
                                this.Log.Debug(debugMessage);
                                // The string is parsed with the destination web's locale. A parse
                                // failure only logs a warning and leaves the old value.
                                field.Value = DateTime.Parse(culletedDateTimeString, locale);
                            }
                            catch (FormatException ex) {
                                this.Log.Warn(string.Format("Error parsing the DateTime string '{0}' with {1} format", culletedDateTimeString, locale), ex);
                            }
                        }
                    }
                }
            }
        }

        private void BindFormFieldValues() {
            foreach (DataRow row in ((DataTable)this.FormRepeater.DataSource).Rows) {
                BaseFieldControl field = row["Control"] as BaseFieldControl;
                object fieldValue = row["Value"];

                // Initial values are set only on the first request, so values a user has edited
                // survive a postback.
                if (field != null && fieldValue != null && !DBNull.Value.Equals(fieldValue) && fieldValue.ToString() != string.Empty && !this.Page.IsPostBack) {
                    // Set the value the first time through
                    field.Value = fieldValue;

                    // Check multiple choice fields for proper check-marking
                    if (field is CheckBoxChoiceField && fieldValue is SPFieldMultiChoiceValue) {
                        SPFieldMultiChoiceValue multiChoiceValue = (SPFieldMultiChoiceValue)fieldValue;

                        foreach (object control in field.Controls) {
                            CheckBox checkBox = control as CheckBox;
                            if (checkBox != null) {
                                // Each box is cleared first, so only choices in the stored value
                                // end up checked. Labels are HTML-decoded before they are
                                // compared.
                                checkBox.Checked = false;

                                for (int i = 0; i < multiChoiceValue.Count; i++) {
                                    if (SPHttpUtility.HtmlDecode(checkBox.Text).Equals(multiChoiceValue[i])) {
                                        checkBox.Checked = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Override some settings on date time fields
                if (field is DateTimeField) {
                    DateTimeControl control = (DateTimeControl)field?.TemplateContainer.FindControl("DateTimeField");
                    if (control != null) {
                        // Points the date picker at a different frame page by replacing
                        // "iframe.aspx" in the control's frame URL.
                        control.DatePickerFrameUrl = control.DatePickerFrameUrl.Replace("iframe.aspx", "BRIREREL/DatePickerFrame.aspx");

                        string fieldName = (string)row["ID"];
                        SPFieldDateTime actualField = this.TargetContext.List.Fields.TryGetField(fieldName) as SPFieldDateTime;
                        if (actualField != null) {
                            // The picker's date-only mode follows the destination field's
                            // DisplayFormat.
                            control.DateOnly = actualField.DisplayFormat == SPDateTimeFieldFormatType.DateOnly;
                            control.TimeOnly = false; // No time-only fields in SharePoint
                        }
                    }
                }
            }
        }
        #endregion
    }
}

// Stand-in for SharePoint Server 2013: the control that edits the value of one field of an item (a text box in its template).
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Globalization;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class BaseFieldControl : Control, INamingContainer
    {
        private object value;
        private bool valueSet;
        private Control templateContainer;

        public Guid ListId { get; set; }

        public string FieldName { get; set; }

        public SPControlMode ControlMode { get; set; }

        public SPContext RenderContext { get; set; }

        public SPContext ItemContext { get; set; }

        /// <summary>The field of the list the control edits.</summary>
        public SPField Field
        {
            get
            {
                SPContext context = this.ItemContext ?? this.RenderContext ?? SPContext.Current;
                if (context == null || string.IsNullOrEmpty(this.FieldName))
                {
                    return null;
                }

                SPList list = this.ListId != Guid.Empty ? context.Web.Lists[this.ListId] : context.List;
                return list == null || !list.Fields.ContainsField(this.FieldName) ? null : list.Fields.GetFieldByInternalName(this.FieldName);
            }
        }

        /// <summary>The control's template: the inputs the value is edited in.</summary>
        public Control TemplateContainer
        {
            get
            {
                this.EnsureChildControls();
                return this.templateContainer;
            }
        }

        /// <summary>
        /// The value: what was posted in the control's inputs once they are loaded, else the value
        /// set (or the item's value).
        /// </summary>
        public virtual object Value
        {
            get
            {
                this.EnsureChildControls();
                if (this.Page != null && this.Page.IsPostBack && this.HasPostedValue())
                {
                    return this.ReadValue();
                }

                if (!this.valueSet && this.ItemContext != null && this.ItemContext.ListItem != null && this.Field != null)
                {
                    return this.ItemContext.ListItem[this.Field.Id];
                }

                return this.value;
            }

            set
            {
                this.EnsureChildControls();
                this.value = value;
                this.valueSet = true;
                this.WriteValue(value);
            }
        }

        /// <summary>
        /// This stub routes this property to the control's Value, so it can return a posted input,
        /// whereas SharePoint reads and writes the list item's field value directly.
        /// </summary>
        public object ItemFieldValue
        {
            get { return this.Value; }
            set { this.Value = value; }
        }

        protected override void CreateChildControls()
        {
            this.templateContainer = new Control();
            this.Controls.Add(this.templateContainer);
            this.CreateInputs(this.templateContainer);
        }

        protected virtual void CreateInputs(Control container)
        {
            // SharePoint builds a field control's inputs from the rendering template the control
            // names, but this stub always adds one text box.
            container.Controls.Add(new TextBox { ID = "TextField" });
        }

        protected virtual bool HasPostedValue()
        {
            return this.Page.Request.Form[((TextBox)this.templateContainer.FindControl("TextField")).UniqueID] != null;
        }

        protected virtual object ReadValue()
        {
            string text = ((TextBox)this.templateContainer.FindControl("TextField")).Text;
            return string.IsNullOrEmpty(text) ? null : text;
        }

        protected virtual void WriteValue(object value)
        {
            ((TextBox)this.templateContainer.FindControl("TextField")).Text = value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }
}

// Stand-in for SharePoint Server 2013: the field control of date and time fields (a DateTimeControl in its template).
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Web.UI;

    public class DateTimeField : BaseFieldControl
    {
        public bool DateOnly { get; set; }

        public bool TimeOnly { get; set; }

        private DateTimeControl Picker
        {
            get { return (DateTimeControl)this.TemplateContainer.FindControl("DateTimeField"); }
        }

        protected override void CreateInputs(Control container)
        {
            container.Controls.Add(new DateTimeControl { ID = "DateTimeField" });
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // TimeOnly is not passed on, so the date box always renders.
            this.Picker.DateOnly = this.DateOnly;
        }

        protected override bool HasPostedValue()
        {
            return this.Page.Request.Form[this.Picker.UniqueID + "$" + DateTimeControl.DateInputId] != null;
        }

        /// <summary>The picked date; with DateOnly its time is midnight.</summary>
        protected override object ReadValue()
        {
            DateTime? value = this.Picker.PostedDate(!this.DateOnly);
            return value.HasValue ? (object)value.Value : null;
        }

        protected override void WriteValue(object value)
        {
            if (value is DateTime)
            {
                this.Picker.SelectedDate = (DateTime)value;
            }
        }
    }
}

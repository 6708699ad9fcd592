// Stand-in for SharePoint Server 2013: the date picker (a date box, and hour and minute lists unless DateOnly).
namespace Microsoft.SharePoint.WebControls
{
    using System;
    using System.Globalization;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class DateTimeControl : Control, INamingContainer
    {
        internal const string DateInputId = "DateTimeFieldDate";

        private DateTime? selectedDate;

        public DateTimeControl()
        {
            this.DatePickerFrameUrl = "/_layouts/15/iframe.aspx";
        }

        public bool DateOnly { get; set; }

        /// <summary>Only the hour and minute lists, no date box.</summary>
        public bool TimeOnly { get; set; }

        /// <summary>
        /// Stored but never read in this stub, while SharePoint's control loads its calendar picker
        /// from this URL.
        /// </summary>
        public string DatePickerFrameUrl { get; set; }

        public DateTime SelectedDate
        {
            get { return this.selectedDate ?? this.PostedDate(!this.DateOnly) ?? DateTime.MinValue; }
            set { this.selectedDate = value; }
        }

        /// <summary>The date posted in the date box (yyyy-MM-dd or the current culture), with the posted hours and minutes when asked.</summary>
        internal DateTime? PostedDate(bool withTime)
        {
            if (this.Page == null || !this.Page.IsPostBack)
            {
                return null;
            }

            string text = this.Page.Request.Form[this.UniqueID + "$" + DateInputId];
            DateTime date;
            if (string.IsNullOrEmpty(text) || !DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
            {
                return null;
            }

            date = date.Date;
            if (withTime)
            {
                int hours, minutes;
                if (int.TryParse(this.Page.Request.Form[this.UniqueID + "$" + DateInputId + "Hours"], out hours))
                {
                    date = date.AddHours(hours);
                }

                if (int.TryParse(this.Page.Request.Form[this.UniqueID + "$" + DateInputId + "Minutes"], out minutes))
                {
                    date = date.AddMinutes(minutes);
                }
            }

            return date;
        }

        /// <summary>
        /// TimeOnly is ignored here and the date box is always written, whereas SharePoint's
        /// control then shows only the hour and minute lists.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            DateTime? value = this.selectedDate ?? this.PostedDate(true);
            // An HTML date input in this stub, where SharePoint writes a text box with a calendar
            // button.
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "date");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, this.UniqueID + "$" + DateInputId);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, value.HasValue ? value.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : string.Empty);
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
            if (!this.DateOnly)
            {
                this.RenderList(writer, "Hours", 24, value.HasValue ? value.Value.Hour : 0);
                this.RenderList(writer, "Minutes", 60, value.HasValue ? value.Value.Minute : 0);
            }
        }

        private void RenderList(HtmlTextWriter writer, string suffix, int count, int selected)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, this.UniqueID + "$" + DateInputId + suffix);
            writer.RenderBeginTag(HtmlTextWriterTag.Select);
            for (int i = 0; i < count; i += suffix == "Minutes" ? 5 : 1)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, i.ToString(CultureInfo.InvariantCulture));
                if (i == selected - (suffix == "Minutes" ? selected % 5 : 0))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                }

                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.Write(i.ToString("00", CultureInfo.InvariantCulture));
                writer.RenderEndTag();
            }

            writer.RenderEndTag();
        }
    }
}

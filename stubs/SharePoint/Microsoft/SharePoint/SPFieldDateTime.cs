// Stand-in for SharePoint Server 2013: a date and time field.
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldDateTime : SPField
    {
        public SPFieldDateTime(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldDateTime(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPFieldDateTime(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        public override Type FieldValueType
        {
            get { return typeof(DateTime); }
        }

        public SPDateTimeFieldFormatType DisplayFormat
        {
            get { return this.Data.Attribute("Format") == "DateOnly" ? SPDateTimeFieldFormatType.DateOnly : SPDateTimeFieldFormatType.DateTime; }
            set { this.Data.Attributes["Format"] = value.ToString(); }
        }

        /// <summary>
        /// Fixed at Gregorian with no setter in this stub, unlike SharePoint, where the calendar
        /// type comes from the field's schema and can be set.
        /// </summary>
        public SPCalendarType CalendarType
        {
            get { return SPCalendarType.Gregorian; }
        }

        public override object GetFieldValue(string value)
        {
            DateTime date;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? (object)date : null;
        }

        public override string GetFieldValueAsText(object value)
        {
            if (!(value is DateTime))
            {
                return base.GetFieldValueAsText(value);
            }

            DateTime date = (DateTime)value;
            return this.DisplayFormat == SPDateTimeFieldFormatType.DateOnly ? date.ToShortDateString() : date.ToShortDateString() + " " + date.ToShortTimeString();
        }
    }
}

// Stand-in for SharePoint Server 2013: a number field.
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldNumber : SPField
    {
        public SPFieldNumber(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldNumber(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPFieldNumber(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        public override Type FieldValueType
        {
            get { return typeof(double); }
        }

        public SPNumberFormatTypes DisplayFormat
        {
            get { return this.Data.Attribute("Decimals") == null ? SPNumberFormatTypes.Automatic : (SPNumberFormatTypes)(int.Parse(this.Data.Attribute("Decimals"), CultureInfo.InvariantCulture) + 1); }
            set
            {
                if (value == SPNumberFormatTypes.Automatic)
                {
                    this.Data.Attributes.Remove("Decimals");
                }
                else
                {
                    this.Data.Attributes["Decimals"] = ((int)value - 1).ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        public double MinimumValue
        {
            get { return double.Parse(this.Data.Attribute("Min") ?? double.MinValue.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); }
            set { this.Data.Attributes["Min"] = value.ToString("R", CultureInfo.InvariantCulture); }
        }

        public double MaximumValue
        {
            get { return double.Parse(this.Data.Attribute("Max") ?? double.MaxValue.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); }
            set { this.Data.Attributes["Max"] = value.ToString("R", CultureInfo.InvariantCulture); }
        }

        public bool ShowAsPercentage
        {
            get { return this.Data.Attribute("Percentage") == "TRUE"; }
            set { this.Data.Attributes["Percentage"] = value ? "TRUE" : "FALSE"; }
        }

        public override object GetFieldValue(string value)
        {
            double number;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : null;
        }
    }
}

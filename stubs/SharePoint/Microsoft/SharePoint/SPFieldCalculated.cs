// Stand-in for SharePoint Server 2013: a field whose value is computed from a formula.
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldCalculated : SPField
    {
        public SPFieldCalculated(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldCalculated(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPFieldCalculated(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        public string Formula
        {
            get { return this.Data.Attribute("Formula"); }
            set { this.Data.Attributes["Formula"] = value; }
        }

        public SPDateTimeFieldFormatType DateFormat
        {
            get { return this.Data.Attribute("Format") == "DateTime" ? SPDateTimeFieldFormatType.DateTime : SPDateTimeFieldFormatType.DateOnly; }
            set { this.Data.Attributes["Format"] = value.ToString(); }
        }

        public SPNumberFormatTypes DisplayFormat
        {
            get { return this.Data.Attribute("Decimals") == null ? SPNumberFormatTypes.Automatic : (SPNumberFormatTypes)(int.Parse(this.Data.Attribute("Decimals"), CultureInfo.InvariantCulture) + 1); }
            set { this.Data.Attributes["Decimals"] = ((int)value - 1).ToString(CultureInfo.InvariantCulture); }
        }

        public int CurrencyLocaleId
        {
            get { return int.Parse(this.Data.Attribute("LCID") ?? "1033", CultureInfo.InvariantCulture); }
            set { this.Data.Attributes["LCID"] = value.ToString(CultureInfo.InvariantCulture); }
        }

        public bool ShowAsPercentage
        {
            get { return this.Data.Attribute("Percentage") == "TRUE"; }
            set { this.Data.Attributes["Percentage"] = value ? "TRUE" : "FALSE"; }
        }

        public SPFieldType OutputType
        {
            get { return (SPFieldType)Enum.Parse(typeof(SPFieldType), this.Data.Attribute("ResultType") ?? "Text"); }
            set { this.Data.Attributes["ResultType"] = value.ToString(); }
        }
    }
}

// Stand-in for SharePoint Server 2013: a multiple lines of text field.
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldMultiLineText : SPField
    {
        public SPFieldMultiLineText(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldMultiLineText(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPFieldMultiLineText(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        public int NumberOfLines
        {
            get { return int.Parse(this.Data.Attribute("NumLines") ?? "6", CultureInfo.InvariantCulture); }
            set { this.Data.Attributes["NumLines"] = value.ToString(CultureInfo.InvariantCulture); }
        }

        public bool RichText
        {
            get { return this.Data.Attribute("RichText") == "TRUE"; }
            set { this.Data.Attributes["RichText"] = value ? "TRUE" : "FALSE"; }
        }

        public SPRichTextMode RichTextMode
        {
            get { return (SPRichTextMode)Enum.Parse(typeof(SPRichTextMode), this.Data.Attribute("RichTextMode") ?? "Compatible"); }
            set { this.Data.Attributes["RichTextMode"] = value.ToString(); }
        }

        public bool AllowHyperlink
        {
            get { return this.Data.Attribute("AllowHyperlink") == "TRUE"; }
            set { this.Data.Attributes["AllowHyperlink"] = value ? "TRUE" : "FALSE"; }
        }

        public bool IsolateStyles
        {
            get { return this.Data.Attribute("IsolateStyles") == "TRUE"; }
            set { this.Data.Attributes["IsolateStyles"] = value ? "TRUE" : "FALSE"; }
        }

        public bool RestrictedMode
        {
            get { return this.Data.Attribute("RestrictedMode") == "TRUE"; }
            set { this.Data.Attributes["RestrictedMode"] = value ? "TRUE" : "FALSE"; }
        }

        public bool AppendOnly
        {
            get { return this.Data.Attribute("AppendOnly") == "TRUE"; }
            set { this.Data.Attributes["AppendOnly"] = value ? "TRUE" : "FALSE"; }
        }
    }
}

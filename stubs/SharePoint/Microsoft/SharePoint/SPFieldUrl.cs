// Stand-in for SharePoint Server 2013: a hyperlink or picture field.
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldUrl : SPField
    {
        public SPFieldUrl(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldUrl(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPFieldUrl(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        public SPUrlFieldFormatType DisplayFormat
        {
            get { return this.Data.Attribute("Format") == "Image" ? SPUrlFieldFormatType.Image : SPUrlFieldFormatType.Hyperlink; }
            set { this.Data.Attributes["Format"] = value.ToString(); }
        }

        public override object GetFieldValue(string value)
        {
            return string.IsNullOrEmpty(value) ? null : new SPFieldUrlValue(value);
        }
    }
}

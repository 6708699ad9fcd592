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

        public SPFieldType OutputType
        {
            get { return (SPFieldType)Enum.Parse(typeof(SPFieldType), this.Data.Attribute("ResultType") ?? "Text"); }
            set { this.Data.Attributes["ResultType"] = value.ToString(); }
        }
    }
}

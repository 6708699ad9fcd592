// Stand-in for SharePoint Server 2013: a field whose value SharePoint computes (e.g. LinkTitle).
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldComputed : SPField
    {
        public SPFieldComputed(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldComputed(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPFieldComputed(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        public bool EnableLookup
        {
            get { return this.Data.Attribute("EnableLookup") == "TRUE"; }
            set { this.Data.Attributes["EnableLookup"] = value ? "TRUE" : "FALSE"; }
        }

    }
}

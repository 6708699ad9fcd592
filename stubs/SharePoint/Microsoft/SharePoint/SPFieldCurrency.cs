// Stand-in for SharePoint Server 2013: a currency field.
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldCurrency : SPFieldNumber
    {
        public SPFieldCurrency(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldCurrency(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPFieldCurrency(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        public int CurrencyLocaleId
        {
            get { return int.Parse(this.Data.Attribute("LCID") ?? "1033", CultureInfo.InvariantCulture); }
            set { this.Data.Attributes["LCID"] = value.ToString(CultureInfo.InvariantCulture); }
        }
    }
}

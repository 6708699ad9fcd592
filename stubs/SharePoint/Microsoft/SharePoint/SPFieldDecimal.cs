// Stand-in for SharePoint Server 2013: a decimal number field.
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldDecimal : SPFieldNumber
    {
        public SPFieldDecimal(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldDecimal(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPFieldDecimal(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

    }
}

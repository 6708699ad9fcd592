// Stand-in for SharePoint Server 2013: the recurrence field of events.
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldRecurrence : SPField
    {
        public SPFieldRecurrence(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldRecurrence(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPFieldRecurrence(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

    }
}

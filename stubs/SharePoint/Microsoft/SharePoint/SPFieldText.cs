// Stand-in for SharePoint Server 2013: a single line of text field.
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldText : SPField
    {
        public SPFieldText(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldText(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPFieldText(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        /// <summary>The longest text for which versions show differences.</summary>
        public int DifferencingLimit
        {
            get { return int.Parse(this.Data.Attribute("DifferencingLimit") ?? "1500", CultureInfo.InvariantCulture); }
            set { this.Data.Attributes["DifferencingLimit"] = value.ToString(CultureInfo.InvariantCulture); }
        }

        public int MaxLength
        {
            get { return int.Parse(this.Data.Attribute("MaxLength") ?? "255", CultureInfo.InvariantCulture); }
            set { this.Data.Attributes["MaxLength"] = value.ToString(CultureInfo.InvariantCulture); }
        }
    }
}

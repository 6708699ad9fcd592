// Stand-in for SharePoint Server 2013: a yes/no field.
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldBoolean : SPField
    {
        public SPFieldBoolean(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldBoolean(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPFieldBoolean(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        public override Type FieldValueType
        {
            get { return typeof(bool); }
        }

        public override object GetFieldValue(string value)
        {
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// This stub gives fixed English "Yes" or "No", whereas SharePoint takes these words from
        /// the web's language.
        /// </summary>
        public override string GetFieldValueAsText(object value)
        {
            return value == null ? string.Empty : Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? "Yes" : "No";
        }
    }
}

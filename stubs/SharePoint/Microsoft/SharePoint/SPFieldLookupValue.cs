// Stand-in for SharePoint Server 2013: a lookup value "id;#value".
using System;
using System.Globalization;

namespace Microsoft.SharePoint
{
    public class SPFieldLookupValue
    {
        public SPFieldLookupValue()
        {
        }

        public SPFieldLookupValue(int lookupId, string lookupValue)
        {
            this.LookupId = lookupId;
            this.LookupValue = lookupValue;
        }

        public SPFieldLookupValue(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
            {
                return;
            }

            int separator = fieldValue.IndexOf(";#", StringComparison.Ordinal);
            int id;
            if (separator < 0)
            {
                if (!int.TryParse(fieldValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    throw new ArgumentException("Invalid lookup value: " + fieldValue);
                }

                this.LookupId = id;
                return;
            }

            if (!int.TryParse(fieldValue.Substring(0, separator), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
            {
                throw new ArgumentException("Invalid lookup value: " + fieldValue);
            }

            this.LookupId = id;
            this.LookupValue = fieldValue.Substring(separator + 2).Replace(";;", ";");
        }

        public int LookupId { get; protected set; }

        public string LookupValue { get; protected set; }

        public override string ToString()
        {
            return this.LookupId.ToString(CultureInfo.InvariantCulture) + ";#" + (this.LookupValue ?? string.Empty).Replace(";", ";;");
        }
    }
}

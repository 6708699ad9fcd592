// Stand-in for SharePoint Server 2013: a hyperlink value "url, description".
using System;

namespace Microsoft.SharePoint
{
    public class SPFieldUrlValue
    {
        public SPFieldUrlValue()
        {
        }

        public SPFieldUrlValue(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
            {
                return;
            }

            int separator = fieldValue.IndexOf(", ", StringComparison.Ordinal);
            this.Url = separator < 0 ? fieldValue : fieldValue.Substring(0, separator).Replace(",,", ",");
            this.Description = separator < 0 ? fieldValue : fieldValue.Substring(separator + 2);
        }

        public string Url { get; set; }

        public string Description { get; set; }

        public override string ToString()
        {
            return (this.Url ?? string.Empty).Replace(",", ",,") + ", " + (this.Description ?? string.Empty);
        }
    }
}

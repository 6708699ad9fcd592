// Stand-in for SharePoint Server 2013: the value of a managed metadata field (one term).
using System;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomyFieldValue
    {
        public TaxonomyFieldValue(SPField field)
        {
            this.WssId = -1;
        }

        /// <summary>Reads "Label|TermGuid".</summary>
        public TaxonomyFieldValue(string fieldValue)
        {
            this.WssId = -1;
            this.PopulateFromLabelGuidPair(fieldValue);
        }

        public string Label { get; set; }

        public string TermGuid { get; set; }

        public int WssId { get; set; }

        public void PopulateFromLabelGuidPair(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            int bar = text.LastIndexOf('|');
            this.Label = bar < 0 ? text : text.Substring(0, bar);
            this.TermGuid = bar < 0 ? string.Empty : text.Substring(bar + 1);
        }

        public override string ToString()
        {
            return this.Label + "|" + this.TermGuid;
        }
    }
}

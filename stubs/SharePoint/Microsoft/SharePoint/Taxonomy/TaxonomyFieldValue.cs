// Stand-in for SharePoint Server 2013: the value of a managed metadata field ("Label|TermGuid").
using System;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomyFieldValue
    {
        public TaxonomyFieldValue(SPField field)
        {
            this.WssId = -1;
        }

        public TaxonomyFieldValue(string value)
        {
            this.WssId = -1;
            this.PopulateFromLabelGuidPair(value);
        }

        internal TaxonomyFieldValue(SPField field, string value)
            : this(value)
        {
        }

        public string Label { get; set; }

        public string TermGuid { get; set; }

        public int WssId { get; set; }

        /// <summary>Reads "Label|TermGuid".</summary>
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
            return (this.Label ?? string.Empty) + "|" + (this.TermGuid ?? string.Empty);
        }
    }
}

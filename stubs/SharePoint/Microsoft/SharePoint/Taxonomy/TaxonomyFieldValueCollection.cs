// Stand-in for SharePoint Server 2013: the values of a multi-value managed metadata field.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomyFieldValueCollection : List<TaxonomyFieldValue>
    {
        public TaxonomyFieldValueCollection(SPField field)
        {
        }

        public TaxonomyFieldValueCollection(SPField field, string value)
        {
            this.PopulateFromLabelGuidPairs(value);
        }

        /// <summary>Reads "Label|TermGuid;Label|TermGuid" (or ";#"-separated).</summary>
        public void PopulateFromLabelGuidPairs(string text)
        {
            this.Clear();
            foreach (string pair in (text ?? string.Empty).Split(new[] { ";#", ";" }, StringSplitOptions.RemoveEmptyEntries))
            {
                this.Add(new TaxonomyFieldValue(pair));
            }
        }

        public override string ToString()
        {
            return string.Join(";#", this.Select(v => v.ToString()));
        }
    }
}

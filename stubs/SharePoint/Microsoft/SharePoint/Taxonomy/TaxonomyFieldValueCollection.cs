// Stand-in for SharePoint Server 2013: the values of a multi-value managed metadata field.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomyFieldValueCollection : List<TaxonomyFieldValue>
    {
        public TaxonomyFieldValueCollection(SPField field)
        {
        }

        /// <summary>Reads "Label|TermGuid;Label|TermGuid".</summary>
        public TaxonomyFieldValueCollection(SPField field, string fieldValue)
        {
            if (!string.IsNullOrEmpty(fieldValue))
            {
                foreach (string pair in fieldValue.Split(';'))
                {
                    this.Add(new TaxonomyFieldValue(pair));
                }
            }
        }

        public override string ToString()
        {
            return string.Join(";", this.Select(v => v.ToString()));
        }
    }
}

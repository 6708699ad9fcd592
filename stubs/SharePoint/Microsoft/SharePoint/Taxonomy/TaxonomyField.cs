// Stand-in for SharePoint Server 2013: a managed metadata field (values are terms of a term set).
using System;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Taxonomy
{
    /// <summary>
    /// Stored like SharePoint stores it: the item value is "Label|TermGuid" (";#"-separated for several);
    /// the field's schema carries SspId, TermSetId, IsKeyword and Mult.
    /// </summary>
    public class TaxonomyField : SPFieldLookup
    {
        public TaxonomyField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public TaxonomyField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal TaxonomyField(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        public Guid SspId
        {
            get { return this.Data.Attribute("SspId") == null ? Guid.Empty : new Guid(this.Data.Attribute("SspId")); }
            set { this.Data.Attributes["SspId"] = value.ToString(); }
        }

        public Guid TermSetId
        {
            get { return this.Data.Attribute("TermSetId") == null ? Guid.Empty : new Guid(this.Data.Attribute("TermSetId")); }
            set { this.Data.Attributes["TermSetId"] = value.ToString(); }
        }

        public Guid AnchorId
        {
            get { return this.Data.Attribute("AnchorId") == null ? Guid.Empty : new Guid(this.Data.Attribute("AnchorId")); }
            set { this.Data.Attributes["AnchorId"] = value.ToString(); }
        }

        public bool IsKeyword
        {
            get { return this.Data.Attribute("IsKeyword") == "TRUE"; }
            set { this.Data.Attributes["IsKeyword"] = value ? "TRUE" : "FALSE"; }
        }

        public bool Open
        {
            get { return this.Data.Attribute("Open") == "TRUE"; }
            set { this.Data.Attributes["Open"] = value ? "TRUE" : "FALSE"; }
        }

        /// <summary>Sets the item's value to the term (written by the item's Update).</summary>
        public void SetFieldValue(SPListItem item, TaxonomyFieldValue taxValue)
        {
            // Unlike SharePoint, which looks up the term's WssId in the site's hidden taxonomy
            // list and stores "WssId;#Label|TermGuid", this stub stores only "Label|TermGuid", so
            // a value read back keeps WssId at -1.
            item[this.InternalName] = taxValue == null || string.IsNullOrEmpty(taxValue.TermGuid) ? null : taxValue.ToString();
        }

        public void SetFieldValue(SPListItem item, TaxonomyFieldValueCollection taxValueCollection)
        {
            // As with single values, the stored text carries no WssId entries, unlike SharePoint's
            // "WssId;#Label|TermGuid" form for each term.
            item[this.InternalName] = taxValueCollection == null || taxValueCollection.Count == 0 ? null : taxValueCollection.ToString();
        }

        public override object GetFieldValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            return this.AllowMultipleValues ? (object)new TaxonomyFieldValueCollection(this, value) : new TaxonomyFieldValue(this, value);
        }
    }
}

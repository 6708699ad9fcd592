// Stand-in for SharePoint Server 2013: a managed metadata field.
using System;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Taxonomy
{
    /// <summary>A field whose values are terms of one term set; values are stored as "Label|TermGuid" (";" between several).</summary>
    public class TaxonomyField : SPField
    {
        internal TaxonomyField(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        public Guid SspId
        {
            get { return ReadGuid("SspId"); }
            set { this.Data.Attributes["SspId"] = value.ToString(); }
        }

        public Guid TermSetId
        {
            get { return ReadGuid("TermSetId"); }
            set { this.Data.Attributes["TermSetId"] = value.ToString(); }
        }

        public Guid AnchorId
        {
            get { return ReadGuid("AnchorId"); }
            set { this.Data.Attributes["AnchorId"] = value.ToString(); }
        }

        public bool AllowMultipleValues
        {
            get { return this.Data.Attribute("Mult") == "TRUE" || this.Data.TypeAsString == "TaxonomyFieldTypeMulti"; }
            set { this.Data.Attributes["Mult"] = value ? "TRUE" : "FALSE"; }
        }

        /// <summary>Whether the field is the enterprise keywords field.</summary>
        public bool IsKeyword
        {
            get { return this.Data.Attribute("IsKeyword") == "TRUE"; }
            set { this.Data.Attributes["IsKeyword"] = value ? "TRUE" : "FALSE"; }
        }

        public void SetFieldValue(SPListItem item, TaxonomyFieldValue value)
        {
            item[this.InternalName] = value == null || string.IsNullOrEmpty(value.TermGuid) ? null : value.ToString();
        }

        public void SetFieldValue(SPListItem item, TaxonomyFieldValueCollection value)
        {
            item[this.InternalName] = value == null || value.Count == 0 ? null : value.ToString();
        }

        private Guid ReadGuid(string name)
        {
            string value = this.Data.Attribute(name);
            Guid id;
            return value != null && Guid.TryParse(value, out id) ? id : Guid.Empty;
        }
    }
}

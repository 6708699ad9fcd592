// Stand-in for SharePoint Server 2013: a field whose value refers to an item of another list.
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldLookup : SPField
    {
        public SPFieldLookup(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldLookup(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPFieldLookup(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        public override Type FieldValueType
        {
            get { return this.AllowMultipleValues ? typeof(SPFieldLookupValueCollection) : typeof(SPFieldLookupValue); }
        }

        /// <summary>The id of the list looked up, as a string ("{guid}").</summary>
        public string LookupList
        {
            get { return this.Data.Attribute("List") ?? string.Empty; }
            set { this.Data.Attributes["List"] = value; }
        }

        public string LookupField
        {
            get { return this.Data.Attribute("ShowField") ?? "Title"; }
            set { this.Data.Attributes["ShowField"] = value; }
        }

        public Guid LookupWebId
        {
            get { return this.Data.Attribute("WebId") == null ? Guid.Empty : new Guid(this.Data.Attribute("WebId")); }
            set { this.Data.Attributes["WebId"] = value.ToString(); }
        }

        public bool AllowMultipleValues
        {
            get { return this.Data.Attribute("Mult") == "TRUE"; }
            set { this.Data.Attributes["Mult"] = value ? "TRUE" : "FALSE"; }
        }

        public SPRelationshipDeleteBehavior RelationshipDeleteBehavior
        {
            get { return (SPRelationshipDeleteBehavior)Enum.Parse(typeof(SPRelationshipDeleteBehavior), this.Data.Attribute("RelationshipDeleteBehavior") ?? "None"); }
            set { this.Data.Attributes["RelationshipDeleteBehavior"] = value.ToString(); }
        }

        public override object GetFieldValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            return this.AllowMultipleValues ? (object)new SPFieldLookupValueCollection(value) : new SPFieldLookupValue(value);
        }

        public override string GetFieldValueAsText(object value)
        {
            SPFieldLookupValue lookup = value as SPFieldLookupValue ?? (value is string ? new SPFieldLookupValue((string)value) : null);
            return lookup != null && !this.AllowMultipleValues ? lookup.LookupValue : base.GetFieldValueAsText(value);
        }
    }
}

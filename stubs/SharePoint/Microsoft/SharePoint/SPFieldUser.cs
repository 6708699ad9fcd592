// Stand-in for SharePoint Server 2013: a field whose value is a user or group.
using System;
using System.Collections.Specialized;
using System.Globalization;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPFieldUser : SPFieldLookup
    {
        public SPFieldUser(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPFieldUser(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPFieldUser(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        public override Type FieldValueType
        {
            get { return this.AllowMultipleValues ? typeof(SPFieldUserValueCollection) : typeof(SPFieldUserValue); }
        }

        public SPFieldUserSelectionMode SelectionMode
        {
            get { return this.Data.Attribute("UserSelectionMode") == "PeopleAndGroups" ? SPFieldUserSelectionMode.PeopleAndGroups : SPFieldUserSelectionMode.PeopleOnly; }
            set { this.Data.Attributes["UserSelectionMode"] = value.ToString(); }
        }

        public int SelectionGroup
        {
            get { return int.Parse(this.Data.Attribute("UserSelectionScope") ?? "0", CultureInfo.InvariantCulture); }
            set { this.Data.Attributes["UserSelectionScope"] = value.ToString(CultureInfo.InvariantCulture); }
        }

        public bool AllowDisplay
        {
            get { return this.Data.Attribute("ShowField") != null && this.Data.Attribute("AllowDisplay") != "FALSE"; }
            set { this.Data.Attributes["AllowDisplay"] = value ? "TRUE" : "FALSE"; }
        }

        public bool Presence
        {
            get { return this.Data.Attribute("Presence") == "TRUE"; }
            set { this.Data.Attributes["Presence"] = value ? "TRUE" : "FALSE"; }
        }

        public override object GetFieldValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            SPWeb web = this.ParentCollection.Web;
            return this.AllowMultipleValues ? (object)new SPFieldUserValueCollection(web, value) : new SPFieldUserValue(web, value);
        }
    }
}

// Stand-in for SharePoint Server 2013: an external data (Business Connectivity Services) field.
using System;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    /// <summary>Its schema names the external entity, the field shown and the related and secondary fields.</summary>
    public class SPBusinessDataField : SPFieldText
    {
        public SPBusinessDataField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public SPBusinessDataField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        internal SPBusinessDataField(SPFieldCollection fields, FieldData data)
            : base(fields, data)
        {
        }

        public string SystemInstanceName
        {
            get { return this.Data.Attribute("SystemInstance"); }
            set { this.Data.Attributes["SystemInstance"] = value; }
        }

        public string EntityNamespace
        {
            get { return this.Data.Attribute("EntityNamespace"); }
            set { this.Data.Attributes["EntityNamespace"] = value; }
        }

        public string EntityName
        {
            get { return this.Data.Attribute("EntityName"); }
            set { this.Data.Attributes["EntityName"] = value; }
        }

        public string BdcFieldName
        {
            get { return this.Data.Attribute("BdcField"); }
            set { this.Data.Attributes["BdcField"] = value; }
        }

        public string RelatedField
        {
            get { return this.Data.Attribute("RelatedField"); }
            set { this.Data.Attributes["RelatedField"] = value; }
        }

        public string Profile
        {
            get { return this.Data.Attribute("Profile"); }
            set { this.Data.Attributes["Profile"] = value; }
        }

        public bool HasActions
        {
            get { return this.Data.Attribute("HasActions") == "TRUE"; }
            set { this.Data.Attributes["HasActions"] = value ? "TRUE" : "FALSE"; }
        }

        /// <summary>The names of the secondary fields shown with the field (":"-separated in the schema's SecondaryFieldBdcNames).</summary>
        public string[] GetSecondaryFieldsNames()
        {
            string names = this.Data.Attribute("SecondaryFieldBdcNames");
            return string.IsNullOrEmpty(names) ? new string[0] : Uri.UnescapeDataString(names).Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}

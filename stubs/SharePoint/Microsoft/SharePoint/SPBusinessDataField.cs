// Stand-in for SharePoint Server 2013: an external data (Business Data Connectivity) column.
using System;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    /// <summary>A column bound to an external content type; its binding is kept in the field's schema attributes.</summary>
    public class SPBusinessDataField : SPFieldText
    {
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

        /// <summary>The names of the secondary fields, kept ":"-separated.</summary>
        public string[] GetSecondaryFieldsNames()
        {
            string names = this.Data.Attribute("SecondaryFieldBdcNames");
            return string.IsNullOrEmpty(names) ? new string[0] : names.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void SetSecondaryFieldsNames(string[] names)
        {
            this.Data.Attributes["SecondaryFieldBdcNames"] = string.Join(":", names ?? new string[0]);
        }
    }
}

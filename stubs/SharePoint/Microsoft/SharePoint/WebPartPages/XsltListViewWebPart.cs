// Stand-in for SharePoint Server 2013: the list view Web Part.
using System;

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>Shows a view of a list, bound by list id (or URL).</summary>
    public class XsltListViewWebPart : StoredWebPart
    {
        public XsltListViewWebPart()
        {
            this.TypeName = typeof(XsltListViewWebPart).FullName;
        }

        public Guid ListId
        {
            get { return ReadGuid("ListId"); }
            set { this.Properties["ListId"] = value.ToString("B"); }
        }

        public Guid WebId
        {
            get { return ReadGuid("WebId"); }
            set { this.Properties["WebId"] = value.ToString("B"); }
        }

        public string ListUrl
        {
            get { return Read("ListUrl"); }
            set { this.Properties["ListUrl"] = value; }
        }

        public string ListName
        {
            get { return Read("ListName"); }
            set { this.Properties["ListName"] = value; }
        }

        private string Read(string name)
        {
            string value;
            return this.Properties.TryGetValue(name, out value) ? value : null;
        }

        private Guid ReadGuid(string name)
        {
            string value = Read(name);
            Guid id;
            return value != null && Guid.TryParse(value, out id) ? id : Guid.Empty;
        }
    }
}

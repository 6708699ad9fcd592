// Stand-in for SharePoint Server 2013: a Web Part of a type the stand-in does not render, kept with its properties.
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>A Web Part read from a page or an import: its type name and exported properties.</summary>
    public class StoredWebPart : WebPart
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public StoredWebPart()
        {
        }

        /// <summary>Full name of the Web Part's type, as exported.</summary>
        public string TypeName { get; set; }

        /// <summary>The exported properties other than the common ones (Title, Hidden …).</summary>
        public IDictionary<string, string> Properties
        {
            get { return this.properties; }
        }
    }
}

// Stand-in for SharePoint Server 2013: a user field value "id;#name".
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPFieldUserValue : SPFieldLookupValue
    {
        private readonly SPWeb web;

        public SPFieldUserValue(SPWeb web, string fieldValue)
            : base(fieldValue)
        {
            this.web = web;
        }

        public SPFieldUserValue(SPWeb web, int lookupId, string lookupValue)
            : base(lookupId, lookupValue)
        {
            this.web = web;
        }

        /// <summary>The user the value names; null for a group or an unknown id.</summary>
        public SPUser User
        {
            get { return this.web != null && this.web.Site.Data.FindUser(this.LookupId) != null ? new SPUser(this.web, this.LookupId) : null; }
        }
    }
}

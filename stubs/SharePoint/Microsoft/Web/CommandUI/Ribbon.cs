// Stand-in for SharePoint Server 2013: the server ribbon (Microsoft.Web.CommandUI), which controls can trim.
namespace Microsoft.Web.CommandUI
{
    using System;
    using System.Collections.Generic;
    using System.Web.UI.WebControls;

    public class Ribbon : WebControl
    {
        private readonly HashSet<string> trimmedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Removes the ribbon control (tab, group or button) of this id from the page.</summary>
        public void TrimById(string id)
        {
            this.trimmedIds.Add(id);
        }

        public bool IsTrimmed(string id)
        {
            return this.trimmedIds.Contains(id);
        }
    }
}

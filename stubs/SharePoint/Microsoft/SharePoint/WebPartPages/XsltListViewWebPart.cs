// Stand-in for SharePoint Server 2013: the web part that shows a view of a list.
using System;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    public class XsltListViewWebPart : WebPart
    {
        [Personalizable]
        public Guid ListId { get; set; }

        [Personalizable]
        public string ListUrl { get; set; }

        [Personalizable]
        public string ListName { get; set; }

        [Personalizable]
        public Guid WebId { get; set; }

        [Personalizable]
        public string ViewGuid { get; set; }
    }
}

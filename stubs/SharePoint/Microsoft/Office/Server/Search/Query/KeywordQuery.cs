// Stand-in for SharePoint Server 2013: a keyword query (keyword query language: words and property restrictions).
using Microsoft.SharePoint;

namespace Microsoft.Office.Server.Search.Query
{
    public class KeywordQuery : Query
    {
        public KeywordQuery()
            : base(SPContext.Current == null ? null : SPContext.Current.Site)
        {
        }

        public KeywordQuery(SPSite site)
            : base(site)
        {
        }
    }
}

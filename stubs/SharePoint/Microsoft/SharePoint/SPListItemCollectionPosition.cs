// Stand-in for SharePoint Server 2013: where the next page of a paged query starts.
namespace Microsoft.SharePoint
{
    public class SPListItemCollectionPosition
    {
        public SPListItemCollectionPosition(string strPagingInfo)
        {
            this.PagingInfo = strPagingInfo;
        }

        /// <summary>"Paged=TRUE&amp;p_ID=n": the id of the last item of the page before.</summary>
        public string PagingInfo { get; private set; }
    }
}

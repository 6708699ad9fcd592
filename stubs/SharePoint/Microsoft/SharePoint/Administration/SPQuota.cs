// Stand-in for SharePoint Server 2013: the quota of a site collection.
namespace Microsoft.SharePoint.Administration
{
    public class SPQuota
    {
        internal SPQuota(long storageMaximumLevel)
        {
            this.StorageMaximumLevel = storageMaximumLevel;
        }

        /// <summary>The most bytes the site collection may store; 0 means no limit.</summary>
        public long StorageMaximumLevel { get; private set; }
    }
}

// Stand-in for the AppFabric 1.1 cache client (Microsoft.ApplicationServer.Caching): a cache host address.
namespace Microsoft.ApplicationServer.Caching
{
    /// <summary>The host name and cache port of one cache host.</summary>
    public class DataCacheServerEndpoint
    {
        public DataCacheServerEndpoint(string hostName, int cachePort)
        {
        }
    }
}

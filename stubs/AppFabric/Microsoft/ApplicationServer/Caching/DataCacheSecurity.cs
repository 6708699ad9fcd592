// Stand-in for the AppFabric 1.1 cache client (Microsoft.ApplicationServer.Caching): security settings.
namespace Microsoft.ApplicationServer.Caching
{
    /// <summary>The security mode and protection level of the channel to the cache hosts.</summary>
    public class DataCacheSecurity
    {
        public DataCacheSecurity(DataCacheSecurityMode securityMode, DataCacheProtectionLevel protectionLevel)
        {
        }
    }

    public enum DataCacheSecurityMode
    {
        Transport = 1
    }

    public enum DataCacheProtectionLevel
    {
        EncryptAndSign = 2
    }

    public enum DataCacheServiceAccountType
    {
        LocalSystem = 2,
        NetworkService = 3
    }
}

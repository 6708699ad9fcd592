// Stand-in for the AppFabric 1.1 cache client (Microsoft.ApplicationServer.Caching): security settings.
namespace Microsoft.ApplicationServer.Caching
{
    /// <summary>The security mode and protection level of the channel to the cache hosts.</summary>
    public class DataCacheSecurity
    {
        public DataCacheSecurity(DataCacheSecurityMode securityMode, DataCacheProtectionLevel protectionLevel)
        {
            this.SecurityMode = securityMode;
            this.ProtectionLevel = protectionLevel;
        }

        public DataCacheSecurityMode SecurityMode { get; private set; }

        public DataCacheProtectionLevel ProtectionLevel { get; private set; }
    }

    public enum DataCacheSecurityMode
    {
        None = 0,
        Transport = 1,
        Message = 2
    }

    public enum DataCacheProtectionLevel
    {
        None = 0,
        Sign = 1,
        EncryptAndSign = 2
    }

    public enum DataCacheServiceAccountType
    {
        DomainAccount = 0,
        SystemAccount = 1,
        LocalSystem = 2,
        NetworkService = 3
    }
}

// Stand-in for the AppFabric 1.1 cache client (Microsoft.ApplicationServer.Caching): the error codes.
namespace Microsoft.ApplicationServer.Caching
{
    /// <summary>Error codes of <see cref="DataCacheException"/> (the numbers of the ERRCA codes).</summary>
    public static class DataCacheErrorCode
    {
        public const int NamedCacheDoesNotExist = 9;
        public const int RetryLater = 17;
        public const int Timeout = 18;
        public const int SerializationException = 31;
        public const int ServerNull = 44;
    }
}

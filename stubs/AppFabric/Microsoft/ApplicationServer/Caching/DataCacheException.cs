// Stand-in for the AppFabric 1.1 cache client (Microsoft.ApplicationServer.Caching): a cache error with its code.
using System;

namespace Microsoft.ApplicationServer.Caching
{
    /// <summary>An error of the cache client; ErrorCode is one of the <see cref="DataCacheErrorCode"/> values.</summary>
    public class DataCacheException : Exception
    {
        public DataCacheException(string message, int errorCode)
            : this(message, errorCode, null)
        {
        }

        public DataCacheException(string message, int errorCode, Exception innerException)
            : base(message, innerException)
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>Gets the error code.</summary>
        public int ErrorCode { get; private set; }
    }
}

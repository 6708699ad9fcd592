using System;

namespace Caching
{
    /// <summary>
    /// This exception is thrown when a cache is used before Init() was called, or when a cache
    /// can not store an entry.
    /// </summary>
    internal class CacheNotInitializedException : ApplicationException
    {
        public CacheNotInitializedException(string message) : base( message )
        {
        }
    }
}

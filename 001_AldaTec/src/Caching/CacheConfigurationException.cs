using System;

namespace Caching
{
    /// <summary>
    /// This exception is thrown when caches can not be constructed due to some
    /// kind of typical configuration error or inconsistency.
    /// </summary>
    internal class CacheConfigurationException : ApplicationException
    {
        /// <summary>
        /// The default message is the resource string stored under this key.
        /// </summary>
        public CacheConfigurationException() : base( Msg("CacheConfigurationException.DefaultMessage") )
        {
        }

        public CacheConfigurationException(string message) : base( message )
        {
        }

        private static string Msg(string x) { return ResourceStrings.GetString(x); }
    }
}

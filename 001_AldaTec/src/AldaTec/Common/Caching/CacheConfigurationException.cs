using System;
using System.Text;

namespace AldaTec.Common.Caching
{
    /// <summary>
    /// Indicates that a cache configuration is faulty.
    /// </summary>
    public class CacheConfigurationException : ApplicationException
    {
        /// <summary>
        /// Initializes an exception with the default message.
        /// </summary>
        public CacheConfigurationException()
            : base(GetErrorMessage("CacheConfigurationException.DefaultMessage"))
        {
        }

        /// <summary>
        /// Initializes an exception.
        /// </summary>
        /// <param name="message">The exception's message.</param>
        public CacheConfigurationException(string message)
            : base(message)
        {
        }

        static string GetErrorMessage(string errorId)
        {
            // The message is looked up by key in the resources of the global Caching namespace,
            // not built from the key text.
            return global::Caching.ResourceStrings.GetString(errorId);
        }
    }
}

/*
 * Configuration-layer exception built on BRIRERELPlatformException; PlatformSettings wraps store
 * and persistence errors in it and keeps the original as the inner exception.
 */
namespace AldaTec.Platform.Configuration
{
    using System;

    public class ConfigurationException : BRIRERELPlatformException
    {
        #region ctors

        public ConfigurationException()
        {
        }

        public ConfigurationException(string message) : base(message)
        {
        }

        public ConfigurationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        #endregion
    }
}

using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using AldaTec.Platform;
using AldaTec.Diagnostics;

namespace Diagnostics.Internal
{
    /// <summary>
    /// <para>Provides access to the strings of a localization resource file and returns the value for the given key
    ///  name that is formatted for the specified culture.</para>
    /// </summary>
    internal static class LocalizedStrings
    {
        private static readonly ILog Log;
        private static readonly ResourceManager Resources;

        /// <summary>
        /// Static initializer.
        /// </summary>
        static LocalizedStrings()
        {
            Log = LogManager.GetLogger();
            Assembly a = typeof (LocalizedStrings).Assembly;
            // The base name must match the root namespace plus the resource file name, or
            // GetString throws MissingManifestResourceException.
            Resources = new ResourceManager("AldaTec.Platform.Strings", a);
        }

        #region Internal methods 

        /// <summary>
        /// <para>Formats and returns the value for the given key
        ///  name that is formatted for the current UI culture.</para>
        /// </summary>
        /// <param name="name">The resource key.</param>
        /// <param name="args">The format arguments.</param>
        /// <returns>The localized and formatted string.</returns>
        internal static string GetLocalizedString(string name, params object[] args)
        {
            return GetLocalizedString(name, CultureInfo.CurrentUICulture, args);
        }

        /// <summary>
        /// <para>Formats and returns the value for the given key
        /// name that is formatted for the specified culture.</para>
        /// </summary>
        /// <param name="name">The resource key.</param>
        /// <param name="culture">The culture to use.</param>
        /// <param name="args">The format arguments.</param>
        /// <returns>The localized and formatted string.</returns>
        internal static string GetLocalizedString(string name, CultureInfo culture, params object[] args)
        {
            // Values from the "sppplatform" global resources take precedence over the embedded
            // strings. An empty value counts as missing and falls through.
            string v = BRIRERELGlobalResources.GetResourceObject("sppplatform", name, culture) as string;
            if (string.IsNullOrEmpty(v))
            {
                v = Resources.GetString(name, culture);
            }
            // Formatting happens only when args are given, so templates with literal braces come
            // back unchanged without args. A malformed template is logged and returned
            // unformatted.
            if (!string.IsNullOrEmpty(v) && args != null && args.Length > 0)
            {
                try
                {
                    v = string.Format(v, args);
                }
                catch (FormatException e)
                {
                    Log.Warn(e.Message, e);
                }
            }
            return v;
        }

        #endregion
    }
}

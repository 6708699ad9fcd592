namespace Caching
{
    /// <summary>
    /// One shared instance reads the strings of this assembly, and all access goes through the
    /// static methods.
    /// </summary>
    internal class ResourceStrings : AldaTec.Common.Resources.AbstractModuleResources
    {
        /// <summary>The singleton instance of this class.</summary>
        private static readonly ResourceStrings instance = new ResourceStrings();

        /// <summary>intiializes an instance of this class.</summary>
        private ResourceStrings()
            : base(typeof(ResourceStrings))
        {
        }

        /// <summary>Gets the single instance of this class</summary>
        public static ResourceStrings Instance
        {
            get
            {
                return instance;
            }
        }
        /// <summary>Gets the string associated with the key from the specified resources.</summary>
        internal static string GetString(string key)
        {
            return instance.Resources.GetString(key);
        }
        /// <summary>Gets the string associated with the key within the specified culture from the specified resources.</summary>
        internal static string GetString(string key, System.Globalization.CultureInfo culture)
        {
            return instance.Resources.GetString(key, culture);
        }

        /// <summary>Gets the string associated with the key from the specified resources and formats it with the supplied variable number of arguments. If such string doesn't exist, null is returned.</summary>
        internal static string GetFormattedString(string key, params object[] args)
        {
            // A missing key gives null instead of an exception. A string whose placeholders do not
            // match args still throws FormatException from string.Format.
            string s = GetString(key);
            if (s != null)
            {
                return string.Format(s, args);
            }
            else
            {
                return null;
            }
        }

    }
}

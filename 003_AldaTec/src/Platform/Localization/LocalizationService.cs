using System.Globalization;

namespace AldaTec.Platform.Localization
{
    /// <summary>
    /// Reads the platform's localized strings by name: the shared (global) resources of the web
    /// application first, then the strings embedded in the assembly.
    /// </summary>
    public sealed class LocalizationService
    {
        private static readonly LocalizationService instance = new LocalizationService();

        private LocalizationService()
        {
        }

        /// <summary>
        /// Gets the service.
        /// </summary>
        public static LocalizationService Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Gets the localized string of the specified name, or null when there is none.
        /// </summary>
        public static string GetResourceString(string name)
        {
            return Resources.GetString(name);
        }

        /// <summary>
        /// Formats the localized template of the specified name with the arguments (current culture).
        /// </summary>
        public string Format(string name, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, Resources.GetString(name), args);
        }
    }
}

using System;
using System.Globalization;
using System.Resources;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// The text table of the product (embedded resource "AldaTec.CopyMove"). Every text of the
    /// product is read here; the key is the name of the text.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager resourceManager =
            new ResourceManager("AldaTec.CopyMove", typeof(Resources).Assembly);

        internal static ResourceManager ResourceManager
        {
            get { return resourceManager; }
        }

        /// <summary>
        /// Gets the text in the current UI culture; null when the key is unknown.
        /// </summary>
        internal static string GetString(string key)
        {
            return resourceManager.GetString(key, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Gets the text in the given culture (the current UI culture when null).
        /// </summary>
        internal static string GetString(string key, CultureInfo culture)
        {
            return resourceManager.GetString(key, culture ?? CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Gets the text in the current UI culture with the arguments filled in.
        /// </summary>
        internal static string Get(string key, params object[] args)
        {
            return FormatWith(GetString(key), CultureInfo.CurrentUICulture, args);
        }

        /// <summary>
        /// Gets the text with the arguments filled in. The context gives the culture: a culture
        /// itself, or any object with a Culture property (settings, a running transaction); any
        /// other context means the current UI culture.
        /// </summary>
        internal static string Format(string key, object context, params object[] args)
        {
            CultureInfo culture = GetCulture(context);
            return FormatWith(GetString(key, culture), culture, args);
        }

        /// <summary>
        /// Gets the text in the given culture with the arguments filled in.
        /// </summary>
        internal static string GetString(string key, CultureInfo culture, params object[] args)
        {
            return FormatWith(GetString(key, culture), culture ?? CultureInfo.CurrentUICulture, args);
        }

        internal static string GetText(string key, params object[] args)
        {
            return Get(key, args);
        }

        internal static string Template(string key, params object[] args)
        {
            return Get(key, args);
        }

        internal static string Error_ListNotFound_Template
        {
            get { return GetString("Error_ListNotFound_Template"); }
        }

        internal static string Error_SiteNotFound_Template
        {
            get { return GetString("Error_SiteNotFound_Template"); }
        }

        internal static string Error_AccessDenied_OpenSite_Template
        {
            get { return GetString("Error_AccessDenied_OpenSite_Template"); }
        }

        internal static string FormatString(string key, object context, params object[] args)
        {
            return Format(key, context, args);
        }

        internal static string Format(string key)
        {
            return GetString(key);
        }

        private static CultureInfo GetCulture(object context)
        {
            CultureInfo culture = context as CultureInfo;

            if (culture == null && context != null)
            {
                System.Reflection.PropertyInfo property = context.GetType().GetProperty("Culture",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

                if (property != null && property.PropertyType == typeof(CultureInfo))
                {
                    culture = (CultureInfo)property.GetValue(context, null);
                }
            }

            return culture ?? CultureInfo.CurrentUICulture;
        }

        /// <summary>
        /// Fills the arguments into a text of the table, in the current UI culture.
        /// </summary>
        internal static string FormatWith(this string text, params object[] args)
        {
            return FormatWith(text, CultureInfo.CurrentUICulture, args);
        }

        private static string FormatWith(string text, CultureInfo culture, object[] args)
        {
            if (text == null || args == null || args.Length == 0)
            {
                return text;
            }

            return string.Format(culture, text, args);
        }
    }
}

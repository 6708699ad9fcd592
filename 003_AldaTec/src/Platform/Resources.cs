/*
 * Looks up localized strings, first in the ASP.NET global resource class "sppplatform" for the
 * current UI culture during a web request, then in the assembly's embedded
 * "<AssemblyName>.Strings" resources. GetString picks the source, and FormatString formats what it
 * returns.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Web;

namespace AldaTec.Platform
{
    internal static class Resources
    {
        private static readonly ResourceManager resourceManager;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static Resources()
        {
            Assembly assembly = typeof(Resources).Assembly;
            // An assembly named "X" gives the base name "X.Strings".
            string baseName = string.Concat(assembly.GetName().Name, ".Strings");
            resourceManager = new ResourceManager(baseName, assembly);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetString(string name)
        {
            string value = GetGlobalResourceString("sppplatform", name, CultureInfo.CurrentUICulture);
            // A missing or empty global value counts as absent and falls through to the embedded
            // resources.
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }
            return resourceManager.GetString(name);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string FormatString(string name, params object[] args)
        {
            // If neither source has the name, string.Format receives a null format and throws.
            return string.Format(GetString(name), args);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetGlobalResourceString(string classKey, string resourceKey, CultureInfo culture)
        {
            // Without a current request the global resources are skipped.
            if (HttpContext.Current != null)
            {
                try
                {
                    // A non-string object becomes null through the cast, and a missing resource
                    // class throws an exception that is swallowed, so both cases fall back.
                    return (HttpContext.GetGlobalResourceObject(classKey, resourceKey, culture) as string);
                }
                catch (MissingManifestResourceException)
                {
                }
            }
            return null;
        }
    }
}

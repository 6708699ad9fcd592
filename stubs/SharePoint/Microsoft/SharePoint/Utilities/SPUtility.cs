// Stand-in for SharePoint Server 2013: utilities of the object model (setup paths, icons, access denied …).
using System;
using System.Collections;
using System.IO;
using System.Web;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>
        /// The folder holding SharePoint's setup folders ("Web Server Extensions"): the farm file's folder,
        /// so the setup folder of version 15 (the "hive") is &lt;folder of the farm file&gt;/15.
        /// </summary>
        internal static string HiveRoot
        {
            get
            {
                string farmFile = FarmStore.FilePath;
                return farmFile == null ? AppDomain.CurrentDomain.BaseDirectory : Path.GetDirectoryName(farmFile);
            }
        }

        /// <summary>The path of a file or folder under the setup folder of the version (14 or 15), e.g. TEMPLATE\LAYOUTS\x.aspx.</summary>
        public static string GetVersionedGenericSetupPath(string path, int desiredVersion)
        {
            return Path.Combine(HiveRoot, desiredVersion.ToString(System.Globalization.CultureInfo.InvariantCulture), (path ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
        }

        public static string GetGenericSetupPath(string path)
        {
            return GetVersionedGenericSetupPath(path, 15);
        }

        /// <summary>"_layouts/15" (the layouts folder of the web's compatibility level).</summary>
        public static string GetLayoutsFolder(SPWeb web)
        {
            return "_layouts/15";
        }

        public static string GetLayoutsFolder(SPSite site)
        {
            return "_layouts/15";
        }

        /// <summary>The icon file name SharePoint shows for a file name: ic&lt;extension&gt;.png, icgen.gif for others.</summary>
        public static string MapToIcon(SPWeb web, string fileName, string progId)
        {
            return MapToIcon(web, fileName, progId, IconSize.Size16);
        }

        public static string MapToIcon(SPWeb web, string fileName, string progId, IconSize iconSize)
        {
            string extension = Path.GetExtension(fileName ?? string.Empty).TrimStart('.').ToLowerInvariant();
            if (extension.Length == 0)
            {
                return iconSize == IconSize.Size16 ? "icgen.gif" : "lgicgen.gif";
            }

            return (iconSize == IconSize.Size16 ? "ic" : "lgic") + extension + ".png";
        }

        /// <summary>Access denied: redirected to the access denied page, or thrown when access denied errors are not caught.</summary>
        public static void HandleAccessDenied(Exception ex)
        {
            HttpContext context = HttpContext.Current;
            if (context == null || !SPSecurity.CatchAccessDeniedException)
            {
                throw ex as UnauthorizedAccessException ?? new UnauthorizedAccessException(ex == null ? "Access denied." : ex.Message, ex);
            }

            context.Response.Redirect("/_layouts/15/AccessDenied.aspx?Source=" + HttpUtility.UrlEncode(context.Request.RawUrl), false);
            context.ApplicationInstance.CompleteRequest();
        }

        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context)
        {
            context.Response.Redirect(url, false);
            return true;
        }

        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context, string queryString)
        {
            return Redirect(string.IsNullOrEmpty(queryString) ? url : url + (url.Contains("?") ? "&" : "?") + queryString, flags, context);
        }

        /// <summary>The form of a property bag that SharePoint's internal file methods take (key/value pairs in one array).</summary>
        internal static void UpdateArrayFromHashtable(ref object array, Hashtable properties)
        {
            ArrayList values = new ArrayList();
            if (properties != null)
            {
                foreach (DictionaryEntry entry in properties)
                {
                    values.Add(entry.Key);
                    values.Add(entry.Value);
                }
            }

            array = values.ToArray();
        }
    }
}

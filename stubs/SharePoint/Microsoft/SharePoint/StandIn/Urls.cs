// Stand-in for SharePoint Server 2013: URL helpers of the object model.
using System;

namespace Microsoft.SharePoint.StandIn
{
    internal static class Urls
    {
        /// <summary>"/a/b" from "a/b/", "/a/b", "http://host/a/b"; "/" for the root.</summary>
        public static string ServerRelative(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return "/";
            }

            Uri absolute;
            if (Uri.TryCreate(url, UriKind.Absolute, out absolute) && (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps))
            {
                url = Uri.UnescapeDataString(absolute.AbsolutePath);
            }

            int query = url.IndexOfAny(new[] { '?', '#' });
            if (query >= 0)
            {
                url = url.Substring(0, query);
            }

            url = "/" + url.Replace('\\', '/').Trim('/');
            while (url.Contains("//"))
            {
                url = url.Replace("//", "/");
            }

            return url;
        }

        public static string Combine(string serverRelativeBase, string relative)
        {
            relative = (relative ?? string.Empty).Trim('/');
            if (relative.Length == 0)
            {
                return ServerRelative(serverRelativeBase);
            }

            return serverRelativeBase == "/" || string.IsNullOrEmpty(serverRelativeBase) ? "/" + relative : ServerRelative(serverRelativeBase) + "/" + relative;
        }

        /// <summary>Whether <paramref name="url"/> is <paramref name="prefix"/> or lies below it (server-relative, case-insensitive).</summary>
        public static bool IsUnder(string url, string prefix)
        {
            if (prefix == "/")
            {
                return true;
            }

            return string.Equals(url, prefix, StringComparison.OrdinalIgnoreCase) || url.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The part of a server-relative URL below <paramref name="prefix"/>, without a leading slash.</summary>
        public static string Below(string url, string prefix)
        {
            if (prefix == "/")
            {
                return url.TrimStart('/');
            }

            return url.Length <= prefix.Length ? string.Empty : url.Substring(prefix.Length + 1);
        }

        public static string Parent(string relativeUrl)
        {
            int slash = relativeUrl.LastIndexOf('/');
            return slash < 0 ? string.Empty : relativeUrl.Substring(0, slash);
        }

        public static string Leaf(string relativeUrl)
        {
            int slash = relativeUrl.LastIndexOf('/');
            return slash < 0 ? relativeUrl : relativeUrl.Substring(slash + 1);
        }
    }
}

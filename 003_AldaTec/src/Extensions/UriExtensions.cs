/*
 * Uri helpers: join a name onto the URI's text via Url.Combine, as a Uri or a string, and search
 * that text for a substring.
 */
using System;
using AldaTec.Common;

namespace AldaTec.Extensions {
    public static class UriExtensions {
        public static Uri Append(this Uri baseUri, string name) {
            var uri = baseUri.ToString();
            return new Uri(Url.Combine(uri, name));
        }

        public static string AppendStr(this Uri baseUri, string name) {
            var uri = baseUri.ToString();
            return Url.Combine(uri, name);
        }

        public static bool Contains(this Uri uri, string value, StringComparison comparison = StringComparison.Ordinal) {
            // Ordinal by default, so case counts.
            return uri.ToString().IndexOf(value, comparison) >= 0;
        }
    }
}

namespace AldaTec.Common
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Provides useful helper methods that recognize a canonical URL as a formatted hierarchical
    /// path rather than a plain string.
    /// </summary>
    public class Url : Uri
    {
        #region Public Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="url">Url in a string representation.</param>
        public Url(string url)
            : base(url)
        {
        }

        #endregion

        /// <summary>
        /// Returns true if the two given URL strings equal.
        /// </summary>
        /// <param name="url1">First Url.</param>
        /// <param name="url2">Second Url.</param>
        /// <returns>True if the two given URL strings equal.</returns>
        public static bool Equals(string url1, string url2)
        {
            if (url1.EndsWith("/"))
            {
                url1 = url1.Substring(0, url1.Length - 1);
            }

            if (url2.EndsWith("/"))
            {
                url2 = url2.Substring(0, url2.Length - 1);
            }

            // The whole string is compared ignoring case, including path and query, not only
            // scheme and host.
            return url1.Equals(url2, StringComparison.OrdinalIgnoreCase);
        }

        #region Public Properties

        /// <summary>
        /// Returns the file name part of the URL. If the URL has an extension, it is part of
        /// the file name. Null is returned if the url does not contain a file name.
        /// </summary>
        public string Filename
        {
            get
            {
                // Returns null when the last '.' sits at or before the last '/', meaning the final
                // segment has no dot. For example, "/a/c.txt" gives "c.txt", while "/a.b/c" gives
                // null.
                var path = Path;
                var i = path.LastIndexOf('/');

                if (path.LastIndexOf('.') <= i)
                {
                    return null;
                }

                return path.Substring(i + 1);
            }
        }

        /// <summary>
        /// Gets the canonical path to the resource. The canonical path for a URL
        /// is the path to a resource after the server name, including all directories
        /// but excluding the query string. For example, the canonical path for the URL
        /// http://www.example.com/library/info.asp?url=/workshop/networking is
        /// simply /library/info.asp.
        /// </summary>
        public string CanonicalPath
        {
            get
            {
                // Works on the full string form rather than on Uri members. "://" only counts as a
                // scheme marker when it comes before the first '?', so "://" inside a query value
                // is ignored.
                var url = ToString();
                var p = url.IndexOf("://", StringComparison.Ordinal);
                var q = url.IndexOf('?');

                if (p > 0 && (q == -1 || p < q))
                {
                    var x = url.IndexOf('/', p + 3);
                    if (x > 0 && q > 0)
                    {
                        url = url.Substring(x, q - x);
                    }
                    else if (x > 0 && q == -1)
                    {
                        url = url.Substring(x);
                    }
                    else
                    {
                        url = "/";
                    }
                }
                else if (q > 0)
                {
                    // A relative path has been given.
                    url = url.Substring(0, q);
                }

                return url;
            }
        }

        /// <summary>
        /// Returns the canonical path of the folder that contains the resource
        /// referenced in the URL.
        /// </summary>
        public string ParentCanonicalPath
        {
            get
            {
                var source = CanonicalPath;
                // Takes everything before the last '/': "/library/info.asp" becomes "/library",
                // and "/info.asp" becomes "", which is returned as "/".
                var path = source.Substring(0, source.LastIndexOf('/'));
                return (path.Equals(String.Empty)) ? "/" : path;
            }
        }

        /// <summary>
        /// Returns the URL path without the domain and query string, if any.
        /// </summary>
        public string Path
        {
            get
            {
                // PathAndQuery normally starts with '/', so a '?' at index 0 is not expected and i
                // > 0 is enough.
                var path = PathAndQuery;
                var i = path.IndexOf('?');
                if (i > 0)
                {
                    path = path.Substring(0, i);
                }

                return path;
            }
        }

        /// <summary>
        /// Gets the folder name of folder that contains resource pointed to by the URL.
        /// </summary>
        public string ParentPath
        {
            get
            {
                var source = Path;
                // Same rule as ParentCanonicalPath, applied to the Uri-derived Path instead of the
                // string-parsed CanonicalPath.
                var path = source.Substring(0, source.LastIndexOf('/'));
                return (path.Equals(String.Empty)) ? "/" : path;
            }
        }

        /// <summary>
        /// Returns the last segment in the path portion of the URL.
        /// </summary>
        public string LastSegment
        {
            get
            {
                var parts = Segments;
                return parts[parts.Length - 1];
            }
        }

        /// <summary>
        /// Gets a named query parameter.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <returns>Query parameter value.</returns>
        public string this[string name]
        {
            // Gives null when the parameter is absent; a found value is returned unescaped.
            get { return GetQueryParameter(this, name); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets query parameter by name.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value, converted to string via ToString().</param>
        /// <returns>Url with the appended or modified parameter.</returns>
        public Url SetQueryParameter(string name, object value)
        {
            // Returns a new Url and leaves this instance unchanged. "?name=" is tried first and
            // then "&name=", both ignoring case, so the separator in front keeps "xname=" from
            // matching "name=".
            var url = ToString();
            var p = url.IndexOf("?");
            var q = url.IndexOf("?" + name + "=", StringComparison.OrdinalIgnoreCase);

            if (q == -1)
            {
                q = url.IndexOf("&" + name + "=", StringComparison.OrdinalIgnoreCase);
            }

            if (q == -1 && p == -1)
            {
                // With no query yet, one is started with '?'. The value is appended through
                // ToString without escaping, and a null value yields "name=".
                url = url + "?" + name + "=" + value;
            }
            else if (q == -1)
            {
                url = url + "&" + name + "=" + value;
            }
            else
            {
                var a = url.Substring(0, q + name.Length + 2);

                // The old value ends at the next '&' or '#', so later parameters and any fragment
                // are kept. Only the first match is replaced.
                var c = url.IndexOfAny("&#".ToCharArray(), q + 1);
                if (c == -1)
                {
                    url = a + value;
                }
                else
                {
                    var d = url.Substring(c);
                    url = a + value + d;
                }
            }

            return new Url(url);
        }

        /// <summary>
        /// Combines a base URL with an array of URLs.
        /// </summary>
        /// <remarks>
        /// The method does not contain integrity checks for the base/full URL value.
        /// </remarks>
        /// <param name="urls">Array of individual URLs to combine.</param>
        /// <returns>Complete URL.</returns>
        public static string Combine(params string[] urls)
        {
            var url = urls[0];

            for (var i = 1; i < urls.Length; i++)
            {
                var part = urls[i];

                if (url.EndsWith("/"))
                {
                    if (part.StartsWith("/"))
                    {
                        url += part.Substring(1);
                    }
                    else
                    {
                        url += part;
                    }
                }
                else if (part.StartsWith("/"))
                {
                    // Here the part's own leading slash serves as the separator.
                    url += part;
                }
                else
                {
                    url = url + "/" + part;
                }
            }

            return url;
        }

        /// <summary>
        /// Returns the query string value for the specified key or null if the specified
        /// key is not present.
        /// </summary>
        /// <param name="url">Admitted URL.</param>
        /// <param name="name">Parameter name to search for.</param>
        /// <returns>Query parameter value.</returns>
        protected static string GetQueryParameter(Url url, string name)
        {
            string value = null;

            // Query includes the leading '?' when it is non-empty.
            var query = url.Query;
            if (!String.IsNullOrEmpty(query))
            {
                var start = query.IndexOf(name + "=", StringComparison.OrdinalIgnoreCase);
                if (start >= 0)
                {
                    // Parameter value has been found.
                    var startValue = start + name.Length + 1;
                    var endValue = query.IndexOf('&', startValue);
                    // When no '&' follows, IndexOf returns -1 and the value runs to the end of the
                    // query.
                    if (endValue > start)
                    {
                        // Value is in the middle...
                        var valueLength = endValue - startValue;
                        value = query.Substring(startValue, valueLength);
                    }
                    else
                    {
                        // Value is at the end, so there is no "&"...
                        value = query.Substring(startValue);
                    }

                    // Unescape the value...
                    value = UnescapeDataString(value);
                }
            }
            return value;
        }

        #endregion
    }
}

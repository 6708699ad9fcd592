using System;

namespace AldaTec.Common
{
    /// <summary>
    /// Represents a URL and provides path helpers.
    /// </summary>
    public class Url : Uri
    {
        /// <summary>
        /// Initializes a URL from a string.
        /// </summary>
        /// <param name="url">The URL that this object represents.</param>
        public Url(string url)
            : base(url)
        {
        }

        /// <summary>
        /// Returns the file name referenced by this URL object (if any).
        /// </summary>
        public string Filename
        {
            get
            {
                // Only a last segment containing a dot counts as a file. "/a/b.txt" gives "b.txt",
                // while "/a.b/c" and "/" give null.
                string path = Path;
                int lastSlashIndex = path.LastIndexOf('/');
                int lastDotIndex = path.LastIndexOf('.');
                if (lastDotIndex > lastSlashIndex)
                {
                    return path.Substring(lastSlashIndex + 1);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the canonical path of this URL.
        /// </summary>
        public string CanonicalPath
        {
            get
            {
                // strip off scheme://authority
                string str = ToString();
                // ToString is the unescaped form of the URI, so escaped characters can appear
                // decoded here, unlike in Path.
                int schemeSeparatorOffset = str.IndexOf("://");
                int queryMarkOffset = str.IndexOf('?');

                // A "://" that occurs after the "?" belongs to the query, so such a URL is handled
                // as having no scheme.
                if (schemeSeparatorOffset > 0
                    && (queryMarkOffset == -1 || schemeSeparatorOffset < queryMarkOffset))
                {
                    // it would be much quicker ignoring the odd
                    // '/' after the scheme/authority, e.g. let pathOffet = 7; that is,
                    // run off >http<://
                    // Yet that stopped working, getting pathOffset == -1.
                    // The slower code stays in just in case we'd have an unusual case
                    // that needs the slower one.
                    int pathOffset = str.IndexOf('/', schemeSeparatorOffset + 3);

                    if (pathOffset > 0 && queryMarkOffset > 0)
                    {
                        // we have both path and query
                        str = str.Substring(pathOffset, queryMarkOffset - pathOffset);
                    }
                    else if (pathOffset > 0 && queryMarkOffset == -1)
                    {
                        // no query present, just return the full path
                        str = str.Substring(pathOffset);
                    }
                    else
                    {
                        // the root path
                        str = "/";
                    }
                }
                else if (queryMarkOffset > 0)
                {
                    // a relative URL (no scheme/authority) that was resolved against another URL
                    // may carry a 'path' entry in its query string; the Path property proper returns
                    // the path again, so to compensate for this, we lop off the query component.

                    // pathOffset is always -1 here because the URL has been identified to be relative
                    str = str.Substring(0, queryMarkOffset);
                }

                return str;
            }
        }

        /// <summary>
        /// Gets the path of the parent of this URL's path segements
        /// from the server root as a string.
        /// </summary>
        public string ParentCanonicalPath
        {
            get
            {
                string str = CanonicalPath;
                // CanonicalPath must contain a "/", or Substring gets -1 and throws. "/a/b" gives
                // "/a", "/a/b/" gives "/a/b", and "/a" gives "/".
                string parent = str.Substring(0, str.LastIndexOf('/'));
                if (parent == "")
                {
                    parent = "/";
                }

                return parent;
            }
        }

        /// <summary>
        /// Gets the path of this URL from the server root as a string.
        /// </summary>
        public string Path
        {
            get
            {
                string str = PathAndQuery;
                int questionMarkOffset = str.IndexOf('?');
                if (questionMarkOffset > 0)
                {
                    // Strips the query; the result stays escaped, as PathAndQuery is.
                    str = str.Substring(0, questionMarkOffset);
                }

                return str;
            }
        }

        /// <summary>
        /// Gets the path of the parent of this URL's path segements
        /// from the server root as a string.
        /// </summary>
        public string ParentPath
        {
            get
            {
                string str = Path;
                // Same rules as ParentCanonicalPath, applied to the escaped Path. "/a/b" gives
                // "/a" and a top-level "/a" gives "/".
                string parent = str.Substring(0, str.LastIndexOf('/'));
                if (parent == "")
                {
                    parent = "/";
                }

                return parent;
            }
        }

        /// <summary>
        /// Gets the string at the end of this URL.
        /// </summary>
        public string LastSegment
        {
            get
            {
                string[] parts = Segments;

                // Uri.Segments keeps trailing slashes, so "/a/b/" ends in "b/", and the root path
                // yields "/".
                return parts[parts.Length - 1];
            }
        }

        /// <summary>
        /// Combines two partial URLs such that they are delimited by exactly one slash.
        /// </summary>
        /// <param name="url1">The first (or "navigating") URL.</param>
        /// <param name="url2">The second URL; leading slashes are cropped if url1 has a trailing slash.</param>
        /// <returns>A URL composed from both.</returns>
        public static string Combine(string url1, string url2)
        {
            // ensure that there is exactly one delimiting slash between two partial URLs
            string url;

            // Both arguments must be non-null. Only one leading slash is dropped: "a/" + "/b"
            // gives "a/b", but "a/" + "//b" gives "a//b". "a" + "b" gives "a/b".
            if (url1.EndsWith("/"))
            {
                if (url2.StartsWith("/"))
                {
                    url = url1 + url2.Substring(1);
                }
                else
                {
                    url = url1 + url2;
                }
            }
            else
            {
                if (url2.StartsWith("/"))
                {
                    url = url1 + url2;
                }
                else
                {
                    url = url1 + "/" + url2;
                }
            }

            return url;
        }

        /// <summary>
        /// Tests two URLs for equality (ignoring trailing slashes and casing).
        /// </summary>
        /// <param name="url1">The first URL to test.</param>
        /// <param name="url2">The second URL to test.</param>
        /// <returns>Whether the URLs are equal.</returns>
        public static bool Equals(string url1, string url2)
        {
            // Both arguments must be non-null. Only one trailing slash is removed from each, so
            // "a/" equals "A", but "a//" does not equal "a".
            if (url1.EndsWith("/"))
            {
                url1 = url1.Substring(0, url1.Length - 1);
            }
            if (url2.EndsWith("/"))
            {
                url2 = url2.Substring(0, url2.Length - 1);
            }

            return url1.Equals(url2, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace AldaTec.CopyMove
{
    using System;
    using AldaTec.Common;

    /// <summary>
    /// URL helpers of the data store configuration.
    /// </summary>
    internal static class UrlHelper
    {
        /// <summary>
        /// Drops what does not name the list itself: the query, a view page ("/AllItems.aspx",
        /// "/Forms/AllItems.aspx"), the given suffix when there is one, and a trailing slash.
        /// </summary>
        internal static Url StripRedundantPart(Url url, string suffix)
        {
            string value = url.ToString();
            int index = value.IndexOfAny(new[] { '?', '#' });
            if (index >= 0)
            {
                value = value.Substring(0, index);
            }

            if (value.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
            {
                value = value.Substring(0, value.LastIndexOf('/'));
                if (value.EndsWith("/Forms", StringComparison.OrdinalIgnoreCase))
                {
                    value = value.Substring(0, value.Length - "/Forms".Length);
                }
            }

            if (!string.IsNullOrEmpty(suffix) && value.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                value = value.Substring(0, value.Length - suffix.Length);
            }

            return new Url(value.TrimEnd('/'));
        }
    }
}

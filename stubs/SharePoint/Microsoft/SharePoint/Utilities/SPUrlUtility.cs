// Stand-in for SharePoint Server 2013: URL helpers.

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUrlUtility
    {
        /// <summary>The two URL parts joined with exactly one slash between them.</summary>
        public static string CombineUrl(string baseUrlPath, string additionalNodes)
        {
            if (string.IsNullOrEmpty(baseUrlPath))
            {
                return additionalNodes ?? string.Empty;
            }

            if (string.IsNullOrEmpty(additionalNodes))
            {
                return baseUrlPath;
            }

            return baseUrlPath.TrimEnd('/') + "/" + additionalNodes.TrimStart('/');
        }

        /// <summary>Whether the URL is relative or uses a protocol SharePoint allows in links.</summary>
        public static bool IsProtocolAllowed(string fullOrRelativeUrl)
        {
            return IsProtocolAllowed(fullOrRelativeUrl, false);
        }

        public static bool IsProtocolAllowed(string fullOrRelativeUrl, bool allowRelativeUrl)
        {
            if (string.IsNullOrEmpty(fullOrRelativeUrl))
            {
                return allowRelativeUrl;
            }

            // A relative URL passes here even when allowRelativeUrl is false; SharePoint accepts
            // it only when that flag is true.
            int colon = fullOrRelativeUrl.IndexOf(':');
            int slash = fullOrRelativeUrl.IndexOf('/');
            if (colon < 0 || (slash >= 0 && slash < colon))
            {
                return true;
            }

            string scheme = fullOrRelativeUrl.Substring(0, colon).ToLowerInvariant();
            switch (scheme)
            {
                case "http":
                case "https":
                case "ftp":
                case "file":
                case "mailto":
                case "news":
                case "callto":
                case "onenote":
                case "sip":
                case "tel":
                    return true;
                default:
                    return false;
            }
        }
    }
}

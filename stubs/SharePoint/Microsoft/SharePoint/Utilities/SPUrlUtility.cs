// Stand-in for SharePoint Server 2013: URL helpers (SPUrlUtility).
namespace Microsoft.SharePoint.Utilities
{
    public static class SPUrlUtility
    {
        /// <summary>Joins two URL parts with exactly one slash between them.</summary>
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
    }
}

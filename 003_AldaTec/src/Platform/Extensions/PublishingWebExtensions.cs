namespace AldaTec.Platform.Extensions
{
    using System.Diagnostics.CodeAnalysis;

    using Microsoft.SharePoint.Publishing;

    /// <summary>
    ///     Provides extension methods to classes and interfaces in the
    ///     <see cref="N:Microsoft.SharePoint.Publishing" /> namespace.
    /// </summary>
    public static class PublishingWebExtensions
    {
        #region Public Methods and Operators

        /// <summary>
        /// Returns the page layout with the specified name.
        /// </summary>
        /// <param name="pubWeb">
        /// Publishing web.
        /// </param>
        /// <param name="pageLayoutName">
        /// Page layout name.
        /// </param>
        /// <returns>
        /// Located page layout or <c>null</c>.
        /// </returns>
        public static PageLayout GetPageLayout(this PublishingWeb pubWeb, string pageLayoutName)
        {
            // The first layout whose name matches, ignoring case, wins; when none matches, null is
            // returned.
            foreach (PageLayout pageLayout in pubWeb.GetAvailablePageLayouts())
            {
                if (pageLayout.Name.Equals(pageLayoutName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return pageLayout;
                }
            }

            return null;
        }

        #endregion
    }
}

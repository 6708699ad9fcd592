namespace AldaTec.Platform.Extensions
{
    using Microsoft.SharePoint;

    /// <summary>
    /// Defines an extension methods for the <see cref="SPFile" /> class.
    /// </summary>
    public static class SPFileExtensions
    {
        /// <summary>
        /// Attempy to get a list item from a <see cref="SPFile"/> object.
        /// </summary>
        /// <param name="file">The instance calling the extension method.</param>
        /// <returns>A <see cref="SPListItem"/> object or null.</returns>
        public static SPListItem TryGetItem(this SPFile file)
        {
            // Reading Item can throw SPException for files outside a list.
            try
            {
                return file.Item;
            }
            catch (SPException)
            {
                // not all files have a list item attached.
                return null;
            }
        }

    }
}

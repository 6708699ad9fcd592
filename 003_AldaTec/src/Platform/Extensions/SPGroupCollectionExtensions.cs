namespace AldaTec.Platform.Extensions
{
    using System;
    using Microsoft.SharePoint;

    public static class SPGroupCollectionExtensions
    {
        /// <summary>
        /// Attempts to get the <see cref="SPGroup"/> instance with the given id or null.
        /// </summary>
        /// <param name="groups">The groups to search in.</param>
        /// <param name="id">The id to fetch.</param>
        /// <returns>A <see cref="SPGroup"/> instande or null.</returns>
        public static SPGroup TryGetByID(this SPGroupCollection groups, int id)
        {
            try
            {
                // Every exception is caught, so failures other than a missing group also give
                // null.
                return groups.GetByID(id);
            }
            catch (Exception)
            {
                // swallow and return null.
                return null;
            }
        }
    }
}

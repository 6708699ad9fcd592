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

        /// <summary>
        /// Attempts to get the <see cref="SPGroup"/> instance with the given id.
        /// </summary>
        /// <param name="groups">The groups to search in.</param>
        /// <param name="id">The id to fetch.</param>
        /// <param name="group">The group found, or null.</param>
        /// <returns>True if the group was found.</returns>
        public static bool TryGetByID(this SPGroupCollection groups, int id, out SPGroup group)
        {
            group = groups.TryGetByID(id);
            return group != null;
        }

        /// <summary>
        /// Attempts to get the <see cref="SPGroup"/> instance with the given name or null.
        /// </summary>
        /// <param name="groups">The groups to search in.</param>
        /// <param name="name">The name to fetch.</param>
        /// <returns>A <see cref="SPGroup"/> instance or null.</returns>
        public static SPGroup TryGetByName(this SPGroupCollection groups, string name)
        {
            try
            {
                return groups.GetByName(name);
            }
            catch (Exception)
            {
                // swallow and return null.
                return null;
            }
        }
    }
}

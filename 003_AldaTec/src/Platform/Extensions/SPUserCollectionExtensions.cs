namespace AldaTec.Platform.Extensions
{
    using System;
    using Microsoft.SharePoint;

    /// <summary>
    /// Provides extension methods for the <see cref="SPUserCollection"/> class.
    /// </summary>
    public static class SPUserCollectionExtensions
    {
        /// <summary>
        /// Returns the specified user. Does not throw an exception if the user is not found.
        /// </summary>
        /// <param name="users">Represents the users belonging to a SharePoint site.</param>
        /// <param name="id">Represents an Integer that specifies the numeric site identifier of the user to be returned.</param>
        /// <returns>
        /// Represents the specified user if found; otherwise <c>null</c>.
        /// </returns>
        public static SPUser TryGetByID(this SPUserCollection users, int id)
        {
            // Every exception becomes null, so a missing user and any other failure cannot be told
            // apart.
            try
            {
                return users.GetByID(id);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the specified user in <paramref name="user"/>. Does not throw an exception if the user is not found.
        /// </summary>
        /// <param name="users">Represents the users belonging to a SharePoint site.</param>
        /// <param name="id">Represents an Integer that specifies the numeric site identifier of the user to be returned.</param>
        /// <param name="user">The user if found; otherwise <c>null</c>.</param>
        /// <returns><c>true</c> if the user was found.</returns>
        public static bool TryGetByID(this SPUserCollection users, int id, out SPUser user)
        {
            user = users.TryGetByID(id);
            return user != null;
        }
    }
}

namespace AldaTec.Platform.Extensions
{
    using System;
    using Microsoft.SharePoint.Taxonomy;

    /// <summary>
    /// Provides extension methods for <see cref="TaxonomySession"/> object.
    /// </summary>
    public static class TaxonomySessionExtensions
    {
        /// <summary>
        /// Gets the first group in any of the available term stores matching the specified name.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="name">The group name.</param>
        /// <returns>The <see cref="Group"/> instance if found; otherwise <c>null</c>.</returns>
        public static Group GetFirstGroup(this TaxonomySession session, string name)
        {
            // Term stores and groups are scanned in enumeration order. Name matching is exact and
            // case-sensitive, and the first match wins.
            foreach (TermStore store in session.TermStores)
            {
                foreach (Group group in store.Groups)
                {
                    if (group.Name == name)
                    {
                        return group;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the specified TermSet based on the specified Term Store and TermSet identifiers.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="sspId">The term store identifier.</param>
        /// <param name="termSetId">The term set identifier.</param>
        /// <returns>The <see cref="TermSet"/> instance if found; otherwise <c>null</c>.</returns>
        public static TermSet GetTermSet(this TaxonomySession session, Guid sspId, Guid termSetId)
        {
            foreach (TermStore store in session.TermStores)
            {
                if (store.Id == sspId)
                {
                    // Only the store with the matching id is queried. An unknown store id returns
                    // null, and what is returned for an unknown term set depends on GetTermSet.
                    return store.GetTermSet(termSetId);
                }
            }

            return null;
        }
    }
}

namespace AldaTec.Platform.Extensions
{
    using System;

    using Microsoft.SharePoint;
    
    /// <summary>
    /// Defines methods that should be on all instances of the <see cref="SPListCollection"/> class.
    /// </summary>
    public static class SPListCollectionExtensions
    {
        /// <summary>
        /// Attempt to get a <see cref="SPList"/> instance from the collection.
        /// </summary>
        /// <remarks>
        /// Returns null if the lookup fails.
        /// </remarks>
        /// <param name="lists">The list collection to use.</param>
        /// <param name="listId">The listid to fetch.</param>
        /// <param name="fetchMetadata">Indicating whether the method should fetch the metadata.</param>
        /// <returns>A <see cref="SPList"/> instance or null.</returns>
        public static SPList TryGetList(this SPListCollection lists, Guid listId, bool fetchMetadata)
        {
            SPList list = null;

            try
            {
                // Any of the three exception types below gives null rather than propagating.
                list = lists.GetList(listId, fetchMetadata);
            }
            catch (ArgumentException)
            {
                // ignore, we do not know about the list.
            }
            catch (System.IO.IOException)
            {
                // ignore, we do not know about the list.
            }
            catch (SPException)
            {
                // ignore, we do not know about the list.
            }

            return list;
        }
    }
}

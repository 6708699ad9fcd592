namespace AldaTec.Platform.Extensions
{
    using System;
    using System.Linq;

    using Microsoft.SharePoint;

    /// <summary>
    /// Matches content type ids by the length of their shared string prefix, since child ids extend
    /// their parent's id.
    /// </summary>
    public static class SPContentTypeCollectionExtensions
    {
        #region Public Methods and Operators

        /// <summary>
        /// Returns the content type id from this collection that is the best match for the specified content
        /// type id. The match is created by leaning on the semantics of how content types are identified. 
        /// Thus, the best matching content type id is the root content type in the identifier hierarchy that
        /// diverged the most in the matching process.
        /// 
        /// Example: Using the content type hierarchy "Document:Translation:System Message" which
        /// translates to a system message in Duetsch the best matching content type id (represented as a
        /// string) is "0x0101002039C03B61C64EC4A04F5361F3851065007235338949924C3E4D814759E18C3825010059757290766B24448A7F8EF5A00394B9"
        /// for the content type id "0x0101002039C03B61C64EC4A04F5361F3851065".
        /// </summary>
        /// <remarks>
        /// When no match is found the best match is formed based on the semantics of how content types ids 
        /// are formed. Thus, the next best match will identify the system document content type.
        /// </remarks>
        /// <param name="contentTypes">
        /// The content type collection.
        /// </param>
        /// <param name="contentTypeId">
        /// The content type identifier.
        /// </param>
        /// <param name="excludedContentTypes">
        /// An array of content type identifiers that should be excluded from the collection to match.
        /// </param>
        /// <returns>
        /// The best match.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the content type collection is <c>null</c>.
        /// </exception>
        public static SPContentTypeId BestMatch(
            this SPContentTypeCollection contentTypes, string contentTypeId, params SPContentTypeId[] excludedContentTypes)
        {
            if (contentTypes == null)
            {
                throw new ArgumentNullException("contentTypes");
            }

            if (contentTypeId == null)
            {
                throw new ArgumentNullException("contentTypeId");
            }

            if (contentTypeId == string.Empty)
            {
                throw new ArgumentException("The specified parameter contentTypeId cannot be empty", "contentTypeId");
            }

            SPContentTypeId bestMatch = SPContentTypeId.Empty;
            // Starting at 0 means a candidate must share at least one character to be chosen.
            int bestMatchIndex = 0;

            foreach (SPContentType contentType in contentTypes)
            {
                int matchIndex = 0;
                SPContentTypeId id = contentType.Id;

                // Excluded ids are skipped entirely and can never become the match.
                if (excludedContentTypes == null || Array.IndexOf(excludedContentTypes, id) < 0)
                {
                    string candideId = id.ToString();

                    // Find divergence index
                    for (; matchIndex < contentTypeId.Length && matchIndex < candideId.Length; matchIndex++)
                    {
                        if (contentTypeId[matchIndex] != candideId[matchIndex])
                        {
                            break;
                        }
                    }

                    // Store if higher divergens
                    if (matchIndex > bestMatchIndex)
                    {
                        bestMatch = contentType.Id;
                        bestMatchIndex = matchIndex;
                    }
                }
            }

            // No match, try forming a best match
            if (bestMatch == SPContentTypeId.Empty)
            {
                // When nothing matched, the collection's own BestMatch is used instead.
                bestMatch = contentTypes.BestMatch(new SPContentTypeId(contentTypeId));
            }

            return bestMatch;
        }

        #endregion
    }
}

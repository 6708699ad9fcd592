namespace AldaTec.Platform.Extensions
{
    using System.Collections.Generic;

    using Microsoft.SharePoint;

    public class SPContentTypeIdCollection : List<SPContentTypeId>
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SPContentTypeIdCollection"/> class 
        /// that is empty and has the default initial capacity.
        /// </summary>
        public SPContentTypeIdCollection()
        {
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns the content type id from this group that is the best match for the specified content
        /// type id. The match is created by leaning on the semantics of how content types are identified. 
        /// Thus, the best matching content type id is the root content type in the identifier hierarchy that
        /// diverged the most in the matching process.
        /// 
        /// Example: Using the content type hierarchy "Document:Translation:System Message" which
        /// translates to a system message in Duetsch the best matching content type id (represented as a
        /// string) is "0x0101002039C03B61C64EC4A04F5361F3851065007235338949924C3E4D814759E18C3825010059757290766B24448A7F8EF5A00394B9"
        /// for the content type id "0x0101002039C03B61C64EC4A04F5361F3851065".
        /// </summary>
        /// <param name="contentTypeId">
        /// The content type identifier.
        /// </param>
        /// <returns>
        /// The best match.
        /// </returns>
        public SPContentTypeId BestMatch(SPContentTypeId contentTypeId)
        {
            SPContentTypeId bestMatch = SPContentTypeId.Empty;
            int bestMatchIndex = 0;
            
            // The result is the id sharing the longest string prefix with the target; ties keep
            // the earlier entry.
            foreach (SPContentTypeId id in this)
            {
                int matchIndex = 0;
                // The target is converted to a string on every iteration; the result is the same
                // each time.
                string idString = contentTypeId.ToString();
                string candideId = id.ToString();

                for (; matchIndex < idString.Length && matchIndex < candideId.Length; matchIndex++)
                {
                    if (idString[matchIndex] != candideId[matchIndex])
                    {
                        break;
                    }
                }

                if (matchIndex > bestMatchIndex)
                {
                    bestMatch = id;
                    bestMatchIndex = matchIndex;
                }
            }

            // An empty collection, or no shared first character, returns SPContentTypeId.Empty.
            return bestMatch;
        }

        #endregion
    }
}

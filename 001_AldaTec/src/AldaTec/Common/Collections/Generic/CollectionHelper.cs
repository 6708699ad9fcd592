using System;
using System.Collections.Generic;

namespace AldaTec.Collections.Generic
{
    /// <summary>
    /// Provides helpful functionality for working with collections.
    /// </summary>
    public static class CollectionHelper<T>
    {
        /// <summary>
        /// Tests for element-value equality between two lists. Nulls are handled correctly.
        /// </summary>
        /// <param name="a">The first collection.</param>
        /// <param name="b">The second collection.</param>
        /// <returns>Whether the collections have the same elements in the same order.</returns>
        public static bool Equals(IList<T> a, IList<T> b)
        {
            // nulls are accepted and handled
            if (a == null && b == null)
            {
                return true;
            }
            // Two null lists are equal. A null list never equals a non-null one, not even an empty
            // one.
            if (a == null && b != null)
            {
                return false;
            }
            if (a != null && b == null)
            {
                return false;
            }

            // if lists aren't the same length they're not equal
            if (a.Count != b.Count)
            {
                return false;
            }

            // values must be the same and in the same order
            for (int i = 0; i < a.Count; i++)
            {
                // Elements are compared with Equals(object), so value types are boxed and no
                // IEqualityComparer is consulted.
                T aVal = a[i];
                T bVal = b[i];

                // nulls can of course be compared to each other
                if (aVal != null || bVal != null)
                {
                    if (aVal == null && bVal != null)
                    {
                        return false;
                    }
                    if (aVal != null && bVal == null)
                    {
                        return false;
                    }
                    if (!aVal.Equals(bVal))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Generates a hash code based on a list.
        /// </summary>
        /// <param name="list">The list to compute a hash code for.</param>
        /// <returns>The combined hash code of all the items contained in the list.</returns>
        public static int GetHashCode(IList<T> list)
        {
            int hash = 0;

            if (list != null)
            {
                foreach (T a in list)
                {
                    // Null elements are skipped, so {null, 5} and {5} hash alike. That is allowed,
                    // since equal lists still hash equally.
                    if (a != null)
                    {
                        // Example for int {1, 2}: 29*0+1 = 1, then 29*1+2 = 31. Overflow wraps in
                        // the default unchecked context.
                        hash = 29 * hash + a.GetHashCode();
                    }
                }
            }

            return hash;
        }
    }
}

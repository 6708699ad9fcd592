using System;
using System.Collections.Generic;

namespace AldaTec.Collections {
    /// <summary>
    /// Represents a provides a simple, strongly typed list of strings that can be accessed by index.
    /// </summary>
    public sealed class StringList : List<String> {

        /// <summary>
        /// Initializes a new StringList that is empty and has the default initial capacity.
        /// </summary>
        public StringList() {}

        /// <summary>
        /// Initializes a new StringList that is empty and has the specified initial capacity.
        /// </summary>
        /// <param name="capacity"><see cref="int"/> representing the initial number of names that the StringList can contain.</param>
        public StringList(int capacity) : base(capacity) {}

        /// <summary>
        /// Determines whether an element is in the <see cref="AldaTec.Collections.StringList" />.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="AldaTec.Collections.StringList" />. The value can be null for reference types.</param>
        /// <param name="comparisonType">One of the enumeration values that specifies the rules for the search.</param>
        /// <returns>
        /// true if item is found in the <see cref="AldaTec.Collections.StringList" />; otherwise, false.
        /// </returns>
        public bool Contains( string item, StringComparison comparisonType ) {
            // Scans in list order and stops at the first match, so the cost grows with the number
            // of entries and duplicates do not change the result.
            foreach ( string s in this ) {
                // String.Equals treats two nulls as equal and a null as unequal to any string, so
                // a null item matches only a null entry.
                if ( String.Equals( s, item, comparisonType ) ) {
                    return true;
                }
            }
            // An empty list always reaches this line.
            return false;
        }
    }
}

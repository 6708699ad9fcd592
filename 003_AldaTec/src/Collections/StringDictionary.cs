using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace AldaTec.Collections {

    /// <summary>
    /// Represents a collection of strings keyed by a <see cref="String"/>.
    /// </summary>
    public sealed class StringDictionary : Dictionary<String, String> {

        /// <summary>
        /// Initializes a new StringDictionary that is empty and has the default initial capacity.
        /// </summary>
        public StringDictionary() {}

        /// <summary>
        /// Initializes a new StringDictionary that is empty and has the specified initial capacity.
        /// </summary>
        /// <param name="capacity"><see cref="int"/> representing the initial number of names that the StringDictionary can contain.</param>
        public StringDictionary(int capacity) : base(capacity) {}
    }
}

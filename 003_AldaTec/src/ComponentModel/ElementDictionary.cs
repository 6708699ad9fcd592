using System;
using System.Collections.Generic;

namespace AldaTec.ComponentModel {

    /// <summary>
    /// Represents a collection of <see cref="IElement"/> items keyed by a <see cref="Guid"/>.
    /// </summary>
    public class ElementDictionary : Dictionary<Guid, IElement> {

        /// <summary>
        /// Initializes a new ElementDictionary that is empty and has the default initial capacity.
        /// </summary>
        public ElementDictionary() {}

        /// <summary>
        /// Initializes a new ElementDictionary that is empty and has the specified initial capacity.
        /// </summary>
        /// <param name="capacity"><see cref="int"/> representing the initial number of names that the ElementDictionary can contain.</param>
        public ElementDictionary(int capacity) : base(capacity) {}
    }
}

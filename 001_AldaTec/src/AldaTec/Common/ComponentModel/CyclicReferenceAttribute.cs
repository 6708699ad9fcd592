using System;

namespace AldaTec.ComponentModel
{
    /// <summary>
    /// Indicates that an attribute is a reference to another object of the same type.
    /// Cyclic references must be handled separately when serializing; they must not
    /// be followed into the referenced object, or stack overflows will occur.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CyclicReferenceAttribute : Attribute
    {
        /// <summary>
        /// Initializes an attribute instance.
        /// </summary>
        public CyclicReferenceAttribute()
        {
        }
    }
}

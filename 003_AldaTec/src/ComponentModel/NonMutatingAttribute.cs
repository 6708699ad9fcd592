using System;

namespace AldaTec.ComponentModel {

    /// <summary>
    /// Denotes that a method does not changes the value of a property or field.
    /// </summary>
    [AttributeUsage( AttributeTargets.Method, Inherited = true, AllowMultiple = false )]
    [Serializable()]
    public sealed class NonMutatingAttribute : Attribute {
        /// <summary>
        /// Initializes a new instance of <see cref="NonMutatingAttribute"/>.
        /// </summary>
        public NonMutatingAttribute() {}
    }
}

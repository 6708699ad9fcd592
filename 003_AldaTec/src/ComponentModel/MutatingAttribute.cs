using System;

namespace AldaTec.ComponentModel {

    /// <summary>
    /// Denotes that a method changes the value of a property or field.
    /// </summary>
    [AttributeUsage( AttributeTargets.Method, Inherited = true, AllowMultiple = false )]
    [Serializable()]
    public sealed class MutatingAttribute : Attribute {
        /// <summary>
        /// Initializes a new instance of <see cref="MutatingAttribute"/>.
        /// </summary>
        public MutatingAttribute() {}
    }
}

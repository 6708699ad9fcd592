using System;

namespace AldaTec.ComponentModel
{
    /// <summary>
    /// Denotes that this method mutates the underlying collection; used primarily for documentation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [Serializable]
    public sealed class MutatingAttribute : Attribute
    {
        /// <summary>
        /// Carries no data; marking a method with it is its only effect.
        /// </summary>
        public MutatingAttribute()
        {
        }
    }
}

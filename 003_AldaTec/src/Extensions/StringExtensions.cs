namespace AldaTec.Extensions
{
    using System;

    /// <summary>
    /// Extended methods for the string object type.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Extended version of Split() method for the string object type: it adds missing functionality
        /// to split strings using multiple character delimiters. Even though StringSpliOptions enumerator
        /// underwent changes in .Net 3.5, the StringExtensions class is still useful since it adds the missing
        /// string.Split() method overload to the extended methods introduced in .Net 3.5.
        /// </summary>
        /// <param name="s">Extended string type.</param>
        /// <param name="separator">Separator, a sequence of characters rather than a single character: the underlying .Net Split() method does not have an overload for sequences of characters as a "separator" parameter.</param>
        /// <param name="options">String split options.</param>
        /// <returns>Array of extracted strings.</returns>
        public static string[] Split(this string s, string separator, StringSplitOptions options)
        {
            // The whole separator sequence is matched, not its individual characters. For example,
            // "a::b:c".Split("::", StringSplitOptions.None) gives "a" and "b:c".
            return s.Split(new[] { separator }, options);
        }
    }
}

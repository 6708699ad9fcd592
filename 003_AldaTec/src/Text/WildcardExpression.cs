namespace AldaTec.Text
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Simplified representation of the default Regex class, which can operate on the equivalent "wildcard" string expressions.
    /// The '*' matches any sequence of characters, and '?' matches a single character. The expression has to match the whole input.
    /// </summary>
    public class WildcardExpression : Regex
    {
        /// <summary>
        /// Constructs a case sensitive Wildcard expression.
        /// </summary>
        /// <param name="pattern">Expression pattern, supporting '*' and '?' syntax.</param>
        public WildcardExpression(string pattern)
            : base(WildcardToRegex(pattern))
        {
        }

        /// <summary>
        /// Constructs a Wildcard expression with the specified options.
        /// </summary>
        /// <param name="pattern">Expression pattern, supporting '*' and '?' syntax.</param>
        /// <param name="options">Regex options.</param>
        public WildcardExpression(string pattern, RegexOptions options)
            : base(WildcardToRegex(pattern), options)
        {
        }

        /// <summary>
        /// Converts the the specified wildcard into a valid (and equivalent) regular expression.
        /// </summary>
        /// <param name="pattern">Pattern supporting '*' and '?' syntax.</param>
        /// <returns>Regular expression.</returns>
        public static string WildcardToRegex(string pattern)
        {
            // Regex.Escape turns '*' into "\*" and '?' into "\?", so only those escaped forms are
            // rewritten while every other metacharacter stays literal. For example, "*.txt"
            // becomes "^.*\.txt$". The anchors force a whole-input match, and '.' does not match
            // '\n' unless Singleline is set.
            return "^" + Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        }
    }
}

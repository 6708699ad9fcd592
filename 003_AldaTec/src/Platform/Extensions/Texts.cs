namespace AldaTec.Platform.Extensions
{
    /// <summary>
    /// The localized texts of the extension methods (the platform's strings).
    /// </summary>
    public static class Texts
    {
        /// <summary>
        /// Gets the text of the specified name, formatted with the arguments when there are any.
        /// </summary>
        public static string GetText(string name, params object[] args)
        {
            return args == null || args.Length == 0 ? Resources.GetString(name) : Resources.FormatString(name, args);
        }
    }
}

namespace AldaTec.Platform.Diagnostics
{
    /// <summary>
    /// The categories of the platform's diagnostics area; each member's value is the category id.
    /// </summary>
    public enum BRIRERELDiagnosticsCategory
    {
        /// <summary>
        /// Entries of any other logger.
        /// </summary>
        Other = 0,

        /// <summary>
        /// Entries of the platform (loggers under AldaTec.Platform).
        /// </summary>
        Platform = 1,

        /// <summary>
        /// Entries of CopyMove (loggers under AldaTec.CopyMove).
        /// </summary>
        CopyMove = 2
    }
}

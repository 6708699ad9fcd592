namespace AldaTec.Platform.Deployment
{
    /// <summary>
    /// Определяет, издания каких файлов будут пакетированы.
    /// </summary>
    public enum BRIRERELIncludeVersions
    {
        /// <summary>
        /// Values are implicit, so All is 0 and the default; inserting or reordering members
        /// renumbers the rest.
        /// </summary>
        All,
        AllMajor,
        CurrentVersion,
        PublishedVersion,
        AllVersions = All,
        None = CurrentVersion
    }
}

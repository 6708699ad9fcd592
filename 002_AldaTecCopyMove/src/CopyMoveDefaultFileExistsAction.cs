using Microsoft.SharePoint;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// A <see cref="SP.FileExistsAction"/> that's more friendly for string parsing
    /// </summary>
    public enum CopyMoveDefaultFileExistsAction
    {
        /// <summary>
        /// Member names are what text settings parse, so renaming one breaks existing settings.
        /// </summary>
        Default = 0,
        Skip = 1,
        Overwrite = 2,
        /// <summary>
        /// The values are explicit and skip 3, so don't renumber.
        /// </summary>
        Rename = 4,
        AddAsNewVersion = 5
    }
}

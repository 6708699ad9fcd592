using System.IO;
using System.IO.Compression;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// Packs an exported package folder into a ZIP file.
    /// </summary>
    internal static class ZipHelper
    {
        /// <summary>
        /// Writes every file under the directory, with its relative path, into a new ZIP file.
        /// </summary>
        internal static void CreateFromDirectory(string sourceDirectory, string zipFile)
        {
            string parent = Path.GetDirectoryName(zipFile);

            if (!string.IsNullOrEmpty(parent) && !Directory.Exists(parent))
            {
                Directory.CreateDirectory(parent);
            }

            ZipFile.CreateFromDirectory(sourceDirectory, zipFile, CompressionLevel.Optimal, false);
        }
    }

    /// <summary>
    /// Unpacks an uploaded CopyMove package (ZIP) into a folder for import.
    /// </summary>
    internal static class CopyMovePackager
    {
        /// <summary>
        /// Extracts the ZIP file into the folder, which is created when missing. A file that is no
        /// ZIP archive raises <see cref="InvalidDataException"/>.
        /// </summary>
        internal static void ExtractPackage(string outputFolder, string zipFile)
        {
            Directory.CreateDirectory(outputFolder);
            ZipFile.ExtractToDirectory(zipFile, outputFolder);
        }
    }
}

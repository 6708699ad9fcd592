using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.SharePoint.Administration;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// Provides static getters for version and product-specific constants.
    /// </summary>
    public static class CopyMoveInfo
    {
        /// <summary>
        /// The version comes from the assembly identity, and the file version from the file's
        /// version resource. The two can differ.
        /// </summary>
        private static readonly Version version;
        private static readonly Version fileVersion;
        private static readonly DateTime releaseDate;

        /// <summary>
        /// Values are read once, when the type is first used. An exception here makes every later
        /// access to the type fail with TypeInitializationException.
        /// </summary>
        static CopyMoveInfo()
        {
            Assembly asm = typeof(CopyMoveInfo).Assembly;
            CopyMoveInfo.version = asm.GetName().Version;

            string fileVersionString = FileVersionInfo.GetVersionInfo(asm.Location).FileVersion;
            // Version parsing throws if the file version string is missing or not in
            // major.minor[.build[.revision]] form.
            CopyMoveInfo.fileVersion = new Version(fileVersionString);

            // The release date is fixed rather than read from the assembly. It is passed to the
            // license check as both date arguments.
            CopyMoveInfo.releaseDate = new DateTime(2016, 4, 18);
        }

        /// <summary>
        /// Gets the unique (internal) name of the product.
        /// </summary>
        public static string Name
        {
            get
            {
                return "CopyMove";
            }
        }

        /// <summary>
        /// Gets the title of the product.
        /// </summary>
        public static string Title
        {
            get
            {
                return "CopyMove for SharePoint 2007";
            }
        }

        /// <summary>
        /// Gets the name of the product with its major version, for example "CopyMove4".
        /// </summary>
        public static string NameVersion
        {
            get
            {
                return CopyMoveInfo.Name + CopyMoveInfo.version.Major;
            }
        }

        /// <summary>
        /// Gets the version of the product.
        /// </summary>
        public static Version Version
        {
            get
            {
                return CopyMoveInfo.version;
            }
        }

        public static Version FileVersion
        {
            get
            {
                return CopyMoveInfo.fileVersion;
            }
        }

        /// <summary>
        /// Gets the release date of the product.
        /// </summary>
        public static DateTime ReleaseDate
        {
            get
            {
                return CopyMoveInfo.releaseDate;
            }
        }

        /// <summary>
        /// Records the installed product and its version in the farm's property bag.
        /// </summary>
        internal static void Enable()
        {
            SPFarm farm = SPFarm.Local;
            farm.Properties[CopyMoveInfo.Name] = CopyMoveInfo.Version.ToString();
            farm.Update();
        }
    }
}

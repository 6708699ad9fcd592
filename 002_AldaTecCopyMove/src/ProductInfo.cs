using System;
using System.Diagnostics;
using System.Reflection;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// Provides static getters for version and product-specific constants.
    /// </summary>
    public static class ProductInfo
    {
        private static readonly Version version;
        private static readonly Version fileVersion;
        private static readonly DateTime releaseDate;

        static ProductInfo()
        {
            Assembly asm = typeof(ProductInfo).Assembly;
            ProductInfo.version = asm.GetName().Version;

            string fileVersionString = FileVersionInfo.GetVersionInfo(asm.Location).FileVersion;
            ProductInfo.fileVersion = new Version(fileVersionString);

            ProductInfo.releaseDate = new DateTime(2016, 4, 18);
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
        /// Gets the version of the product.
        /// </summary>
        public static Version Version
        {
            get
            {
                return ProductInfo.version;
            }
        }

        public static Version FileVersion
        {
            get
            {
                return ProductInfo.fileVersion;
            }
        }

        /// <summary>
        /// Gets the release date of the product.
        /// </summary>
        public static DateTime ReleaseDate
        {
            get
            {
                return ProductInfo.releaseDate;
            }
        }
    }
}

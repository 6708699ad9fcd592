using System;
using AldaTec.Diagnostics;
using AldaTec.Licensing;
using AldaTec.Platform;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// Result of the licence check of the product. A flag set: the key is accepted only when
    /// <see cref="Valid"/> is present.
    /// </summary>
    [Flags]
    public enum LicenseKeyStatus
    {
        None = 0,

        Valid = 1,

        Invalid = 2,

        Expired = 4,

        Warning = 8
    }

    /// <summary>
    /// The CopyMove application: initialisation of the platform it runs on, its settings and its
    /// licence status.
    /// </summary>
    public static class CopyMoveApplication
    {
        /// <summary>
        /// The site collection feature of the product.
        /// </summary>
        public static readonly Guid SiteFeatureId = new Guid("77c97729-3609-47ef-b3ad-959bc9e29167");

        private static readonly object syncObject = new object();
        private static bool isInitialized;

        public static bool IsInitialized
        {
            get { return isInitialized; }
        }

        /// <summary>
        /// Initializes the platform (logging, cache, licence) once per process.
        /// </summary>
        public static void Initialize()
        {
            lock (syncObject)
            {
                if (!BRIRERELApplication.IsPlatformInitialized)
                {
                    BRIRERELApplication.InitializePlatform();
                }

                isInitialized = true;
            }
        }

        /// <summary>
        /// Gets the settings of the current site collection inside a request, else of the farm.
        /// </summary>
        public static CopyMoveSettings Settings
        {
            get { return CopyMoveSettings.Load(); }
        }

        /// <summary>
        /// Gets whether the installed licence covers the product.
        /// </summary>
        public static bool HasValidLicense
        {
            get
            {
                string licensee;
                return (GetLicenseKeyStatus(out licensee) & LicenseKeyStatus.Valid) == LicenseKeyStatus.Valid;
            }
        }

        /// <summary>
        /// Checks the installed licence for this product. The error message is the licence's own
        /// text of why it is not valid, the one its callers refuse the work with.
        /// </summary>
        public static LicenseKeyStatus GetLicenseKeyStatus(out string errorMessage)
        {
            if (!isInitialized)
            {
                Initialize();
            }

            BRIRERELLicense license = BRIRERELApplication.License;
            string warningMessage, infoMessage;

            LicenseStatus status = license.CheckStatus(CopyMoveInfo.Name, CopyMoveInfo.ReleaseDate, CopyMoveInfo.ReleaseDate, out errorMessage, out warningMessage, out infoMessage);
            LicenseKeyStatus result = LicenseKeyStatus.None;

            if ((status & LicenseStatus.Ok) == LicenseStatus.Ok)
            {
                result |= LicenseKeyStatus.Valid;
            }
            if ((status & LicenseStatus.LicenseExpiredError) == LicenseStatus.LicenseExpiredError)
            {
                result |= LicenseKeyStatus.Expired;
            }
            if ((status & LicenseStatus.AllErrorsMask) != 0)
            {
                result |= LicenseKeyStatus.Invalid;
            }
            if ((status & LicenseStatus.AllWarningsMask) != 0)
            {
                result |= LicenseKeyStatus.Warning;
            }

            return result;
        }

        /// <summary>
        /// Describes the licence for display: the scope holds the error text when the licence is
        /// not valid, the type the warning text, the level the licence information.
        /// </summary>
        public static void LookupLicenseStatus(out string licenseScope, out string licenseType, out string licenseLevel)
        {
            if (!isInitialized)
            {
                Initialize();
            }

            BRIRERELApplication.License.CheckStatus(CopyMoveInfo.Name, CopyMoveInfo.ReleaseDate, CopyMoveInfo.ReleaseDate,
                out licenseScope, out licenseType, out licenseLevel);
        }
    }
}

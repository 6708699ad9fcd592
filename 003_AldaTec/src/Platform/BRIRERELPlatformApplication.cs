using System;
using System.Globalization;
using System.Web;
using Diagnostics.Internal;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using AldaTec.Diagnostics;
using AldaTec.Licensing;
using AldaTec.Platform.Configuration;
using AldaTec.Platform.Diagnostics;

namespace AldaTec.Platform
{
    /// <summary>
    /// This class initializes and provides access to the products of the SharePoint Products and Technologies platform.
    /// </summary>
    public class BRIRERELPlatformApplication
    {
        private static bool _isPlatformInitialized;
        private static BRIRERELLicense _license;
        private static LogConfiguration _logCfg;

        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELPlatformApplication"/> class.
        /// </summary>
        protected BRIRERELPlatformApplication()
        {
        }

        /// <summary>
        /// Sync object used to ensure that the instance creation is thread safe.
        /// </summary>
        protected static object SyncObject = new object();

        #region Properties

        #region Public properties

        /// <summary>
        /// Gets a value indicating whether the SharePoint Products and Technologies Platform has been initialized.
        /// </summary>
        public static bool IsPlatformInitialized
        {
            get
            {
                return _isPlatformInitialized;
            }
        }

        /// <summary>
        /// Provides access to the product license.
        /// </summary>
        public static BRIRERELLicense License
        {
            get
            {
                // Throws InvalidOperationException until InitializePlatform has completed. When no
                // license is loaded, each call returns a new unimported instance, so user and
                // server tracking is not kept between calls.
                EnsurePlatformIsInitialized();
                if (_license == null)
                {
                    // BRIRERELApplication was initialized from an untrusted site (Central admin, Site Administration etc.)
                    // in which case we provide a free license which enables us to run those pages
                    return new BRIRERELLicense();
                }
                return _license;
            }
        }
        #endregion

        #endregion

        #region Methods

        #region Public methods

        /// <summary>
        /// Initializes the SharePoint Products and Technologies Platform.
        /// </summary>
        /// <remarks>
        /// The platform has to be initialised before used though all the public properties are still
        /// accessible without the platform being initialised.
        /// </remarks>
        public static void InitializePlatform()
        {
            if (!_isPlatformInitialized)
            {
                // to prevent simultaneous initialisations of this platform, use locking to ensure only one thread initialises
                // the platform at a time
                lock (SyncObject)
                {
                    // check if platform already initialised by another thread, in which case skip init and return current instance
                    if (!_isPlatformInitialized)
                    {
                        BRIRERELHelper.RunAsProcessAccount(RunInit);
                    }
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Releases any system resources used by the platform.
        /// </summary>
        /// <remarks>
        /// Ensure that this static method is called only once. Repeated calls will produce errors. Typically the method is
        /// called from the Dispose method of the HTTP Module and from the finalizer of the service.
        /// </remarks>
        public static void ShutDown()
        {
            LogManager.ShutDown();
        }

        private static void FarmHasChanged(object sender, SPConfigurationChangeEventArgs e)
        {
            // ObjectChanged is raised for any configuration object, and only a change to the local
            // farm object reloads. Clearing first means a failed reload leaves no license instead
            // of the old one.
            if (SPFarm.Local.Id == e.ObjectId)
            {
                _license = null;
                ReloadLicense();
            }
        }

        /// <summary>
        /// <para>Gets a localized resource from the web application's App_GlobalResources folder.</para>
        /// </summary>
        /// <param name="classKey">The name of the class that contains the name to look for.</param>
        /// <param name="name">The name to look for.</param>
        /// <param name="culture">The culture to use.</param>
        /// <returns>Localized resource from the web application's App_GlobalResources folder.</returns>
        protected static string GetGlobalResourceObject(string classKey, string name, CultureInfo culture)
        {
            if (HttpContext.Current != null)
            {
                try
                {
                    // Gives null when the resource is not a string. A missing App_GlobalResources,
                    // as in console processes, also yields null.
                    return HttpContext.GetGlobalResourceObject(classKey, name, culture) as string;
                }
                catch (System.Resources.MissingManifestResourceException)
                {   // console apps
                }
            }
            return null;
        }


        private static void EnsurePlatformIsInitialized()
        {
            if (!IsPlatformInitialized)
            {
                throw new InvalidOperationException("Platform has not been initialized. Please call BRIRERELApplication.Initialize() first!");
            }
        }

        private static void RunInit()
        {
            if (!LogManager.IsConfigured)
            {
                ConfigureDefaultLogger();
            }
            ReloadLicense();

            // Attached once, because this runs only while _isPlatformInitialized is false under
            // SyncObject.
            SPFarm.ObjectChanged += FarmHasChanged;
            // The flag is set last, so callers pass EnsurePlatformIsInitialized only after the
            // first license load and the handler subscription. If RunInit throws before this, the
            // next call retries.
            _isPlatformInitialized = true;
        }


        private static void ReloadLicense()
        {
            try
            {
                _license = BRIRERELLicense.LoadLocalLicense();
            }
            catch (InvalidCastException) { }
            catch (LicenseException e)
            {
                LogManager.GetLogger().Error(e.Message, e);
            }
        }

        private static void ConfigureDefaultLogger()
        {
            try
            {
                _logCfg = new LogConfiguration();
                BRIRERELDiagnosticsService.Register(SPFarm.Local);
                BRIRERELDiagnosticsService service = BRIRERELDiagnosticsService.Local;
                if (service != null)
                {
                    SPDiagnosticsCategory cat = service[BRIRERELDiagnosticsCategory.Platform];
                    service.WriteTrace(1, cat, TraceSeverity.High, "Initializing the diagnostics service");
                }
                BRIRERELDiagnosticsServiceAppender brirerelAppender = new BRIRERELDiagnosticsServiceAppender();
                _logCfg.Appenders.Add(brirerelAppender);
                LogManager.Configure(_logCfg);
            }
            catch (Exception) { }

        }

        #endregion

        #endregion
    }
}

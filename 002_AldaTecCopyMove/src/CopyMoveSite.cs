using System;
using System.Linq;
using System.Security.Principal;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using AldaTec.Common;
using AldaTec.Diagnostics;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// Provides methods for provisioning the site collection that stores the links list of a web application
    /// </summary>
    internal class CopyMoveSite
    {
        /// <summary>
        /// Gets the class logger
        /// </summary>
        private readonly ILog Log = LogManager.GetLogger();

        #region Ctors

        /// <summary>
        /// Instances come only from Create, EnsureAll and TryOpen.
        /// </summary>
        private CopyMoveSite()
        {
        }

        #endregion

        #region Public static methods

        internal static void Create(SPWebApplication webApp)
        {
            new CopyMoveSite().ProcessWebApplication(webApp);
        }

        /// <summary>
        /// Ensures the data store site of every web application; a failure in one web application
        /// is logged and the others are still processed.
        /// </summary>
        internal static void EnsureAll()
        {
            var copyMoveSite = new CopyMoveSite();
            foreach (SPWebApplication webApp in SPWebService.ContentService.WebApplications)
            {
                try
                {
                    copyMoveSite.ProcessWebApplication(webApp);
                }
                catch (Exception ex)
                {
                    copyMoveSite.Log.Error("Failed to ensure the CopyMove data store of the Web Application '" + webApp.Name + "'", ex);
                }
            }
        }

        /// <summary>
        /// The data store of the web application, or null when none is configured for it.
        /// </summary>
        internal static CopyMoveSite TryOpen(SPWebApplication webApp)
        {
            var webAppConfiguration = CopyMoveWebApplicationConfiguration.Load(webApp);
            // An empty URL counts as no data store. The site behind a non-empty URL is not checked
            // here.
            if (webAppConfiguration == null || String.IsNullOrEmpty(webAppConfiguration.LinksListUrl))
            {
                return null;
            }

            return new CopyMoveSite { UserLinks = new UserLinkList(webAppConfiguration.LinksListUrl) };
        }

        /// <summary>
        /// The user links list of the data store.
        /// </summary>
        internal UserLinkList UserLinks { get; private set; }

        #endregion

        #region Private methods

        private void ProcessWebApplication(
            SPWebApplication webApp)
        {
            Log.Debug("Validating the Web Application '" + webApp.Name + "'");

            // Skip over web apps that aren't active
            if (webApp.Status != SPObjectStatus.Online)
            {
                Log.Debug(String.Format("Skipping the Web application '{0}' with status {1}",
                                         webApp.Name,
                                         webApp.Status));
                return;
            }

            var webAppConfiguration = CopyMoveWebApplicationConfiguration.Load(webApp);
            if (webAppConfiguration == null)
            {
                // The new configuration is not saved here. Its LinksListUrl is empty, so
                // IsLinksListEnabled is true and something is stored only once a URL is resolved
                // below.
                webAppConfiguration = CopyMoveWebApplicationConfiguration.Create(webApp);
            }

            if (!webAppConfiguration.IsLinksListEnabled)
            {
                Log.Debug("Skipping the Web application '" + webApp.Name + "' - the links list has been disabled");
                return;
            }

            if (!IsValidWebApplication(webApp))
            {
                Log.Debug("Skipping the Web Application '" + webApp.Name + "' - it does not host any site collections with CopyMove");
                return;
            }

            Log.Debug("Processing the Web Application '" + webApp.Name + "' - it has one or more site collections with CopyMove enabled");
            Url linksListUrl;
            var configuredLinksListUrl  = webAppConfiguration.LinksListUrl;
            // Precedence: the configured URL first, then the farm-level legacy URL for this web
            // application, then the default wildcard managed path.
            if (String.IsNullOrEmpty(configuredLinksListUrl))
            {
                // If no URL is configured; try to see if the web app is enabled already for legacy support.
                // The presence of the link list on the web application has a special meaning and must be respected indefinitely.
                linksListUrl = GetLegacyLinksListUrl(webApp);
                if (linksListUrl == null)
                {
                    // Use the standard link list URL; create site collection if it does not exist
                    linksListUrl = GetDefaultLinksListUrl(webApp);
                    if (linksListUrl == null)
                    {
                        Log.Debug("Skipping the Web Application '" + webApp.Name + "' - it has no wildcard managed path for the links list");
                        return;
                    }
                    Log.Debug(String.Format("Using default links list {0}", linksListUrl));
                }
                else
                {
                    Log.Debug(String.Format("Using legacy links list {0}", linksListUrl));
                }
            }
            else
            {
                linksListUrl = new Url(configuredLinksListUrl);
                Log.Debug(String.Format("Using links list {0}", linksListUrl));
            }

            // Ensure default settings are used from configuration if there is no value yet
            linksListUrl = EnsureConfiguration(webApp, linksListUrl);

            // Update the configuration in preparation for actions that are going to follow
            var newConfiguredLinksListUrl = linksListUrl.ToString();
            // A null configured URL never equals the resolved one, so a resolved URL is always
            // saved the first time. Later runs write only when the value changes.
            if (!newConfiguredLinksListUrl.Equals(configuredLinksListUrl))
            {
                webAppConfiguration.LinksListUrl = newConfiguredLinksListUrl;
                webAppConfiguration.Update();
            }
        }

        private Url EnsureConfiguration(SPWebApplication webApp, Url linksListUrl)
        {
            var strUrl = linksListUrl.ToString();

            // Strip everything after the website (all "Lists/..." in the URL)
            var index = strUrl.IndexOf("/Lists/", StringComparison.OrdinalIgnoreCase);
            string webUrl = index > 0 ? strUrl.Substring(0, index) : strUrl;

            // Ensure site collection
            EnsureSiteCollection(webApp, new Url(webUrl));

            // Strip redundant URL part to store only site collection in the configuration
            linksListUrl = UrlHelper.StripRedundantPart(linksListUrl, null);
            return linksListUrl;
        }

        /// <summary>
        /// Returns true only when it created the site collection.
        /// </summary>
        private bool EnsureSiteCollection(SPWebApplication webApp, Url linksListUrl)
        {
            if (!SPSite.Exists(linksListUrl))
            {
                CreateSiteCollection(webApp, linksListUrl);
                return true;
            }
            else
            {
                Log.Debug(string.Format("The site collection {0} already exists", linksListUrl));
                return false;
            }
        }

        private void CreateSiteCollection(SPWebApplication webApp, Url linksListUrl)
        {
            SPSite site = null, personalSite = null;

            try
            {
                uint siteCollectionLanguage = 0;

                var defaultZoneUri = webApp.GetResponseUri(SPUrlZone.Default);
                Log.Debug(string.Format("Opening root site collection {0}", defaultZoneUri));
                site = new SPSite(defaultZoneUri.ToString());

                // Prefer English if it is installed
                if (site.RootWeb.RegionalSettings != null)
                {
                    foreach (SPLanguage language in site.RootWeb.RegionalSettings.InstalledLanguages)
                    {
                        if (language.LCID == 1033)
                        {
                            siteCollectionLanguage = 1033;
                            break;
                        }
                    }
                }

                // If English is not installed, use the language of the root web
                if (siteCollectionLanguage == 0)
                {
                    siteCollectionLanguage = site.RootWeb.Language;
                }

                var newSiteCollectionID = Guid.Empty;

                // The account running this code becomes the site collection owner.
                var currentUserId = WindowsIdentity.GetCurrent().Name;
                Log.Info(string.Format("Creating CopyMove site collection {0}; language={1}, ownerLogin='{2}'",
                    linksListUrl,
                    siteCollectionLanguage,
                    currentUserId));

                // The SPSite returned by Sites.Add is disposed once its ID is read; the site is
                // reopened by ID below.
                using (personalSite = webApp.Sites.Add(
                    linksListUrl.PathAndQuery,
                    "CopyMove",
                    "CopyMove Data Store",
                    siteCollectionLanguage,
                    "STS#0", //template
                    currentUserId, //ownerLogin,
                    null, //ownerName,
                    null) //ownerEmail)
                    )
                {
                    Log.Debug(string.Format("Created CopyMove site collection {0}", linksListUrl));
                    newSiteCollectionID = personalSite.ID;
                }

                if (newSiteCollectionID != Guid.Empty)
                {
                    // The finally block disposes this reopened instance.
                    personalSite = new SPSite(newSiteCollectionID);
                    var personalWeb = personalSite.RootWeb;
                    var personalSiteSelfServiceUser = personalSite.Owner.LoginName;

                    // The permission structure of the personal site should be correct; call a function to ensure it
                    personalSite.RootWeb.CreateDefaultAssociatedGroups(
                        personalSiteSelfServiceUser,
                        personalSiteSelfServiceUser,
                        "Site");

                    // Set language and time options on personal web
                    var sourceSettings = site.RootWeb.RegionalSettings;

                    // These regional options are copied from the root web of the default zone root
                    // site collection. They are applied by personalWeb.Update below.
                    var settings = personalWeb.RegionalSettings;
                    settings.LocaleId = sourceSettings.LocaleId;
                    settings.Time24 = sourceSettings.Time24;
                    settings.FirstWeekOfYear = sourceSettings.FirstWeekOfYear;
                    settings.FirstDayOfWeek = sourceSettings.FirstDayOfWeek;
                    settings.CalendarType = sourceSettings.CalendarType;

                    // The data store web is excluded from search crawling.
                    personalWeb.NoCrawl = true;
                    personalWeb.Update();
                }
            }
            finally
            {
                if (site != null)
                {
                    site.Dispose();
                }
                if (personalSite != null)
                {
                    personalSite.Dispose();
                }
            }
        }

        private Url GetLegacyLinksListUrl(SPWebApplication webApp)
        {
            // The farm-level URL counts only when it is absolute (http or https) and opens a site
            // of this web application. Any failure while opening it means no legacy URL.
            var globalConfiguration = CopyMoveSettings.Load(SPFarm.Local);
            var linksListUrl = globalConfiguration.LinksListUrl;

            if (string.IsNullOrEmpty(linksListUrl))
            {
                return null;
            }

            if (!linksListUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            SPSite rootSite = null;
            try
            {
                rootSite = new SPSite(linksListUrl);
                if (rootSite.WebApplication.Id == webApp.Id)
                {
                    return new Url(linksListUrl);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (rootSite != null)
                {
                    rootSite.Dispose();
                }
            }

            return null;
        }

        private Url GetDefaultLinksListUrl(SPWebApplication webApp)
        {
            // Use the "sites" wildcard managed path if present, otherwise the last wildcard managed path
            string managedPath = null;
            // When "sites" is absent, the last wildcard path in enumeration order wins. For
            // example, "teams" then "projects" gives "projects".
            foreach (SPPrefix path in webApp.Prefixes)
            {
                if (path.PrefixType == SPPrefixType.WildcardInclusion)
                {
                    managedPath = path.Name;
                    if ("sites".Equals(path.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        break;
                    }
                }
            }

            if (managedPath != null)
            {
                var defaultZoneUri = webApp.GetResponseUri(SPUrlZone.Default);
                // The path ends in "/Lists/userlinks", which EnsureConfiguration strips back to
                // the site URL.
                return new Url(Url.Combine(defaultZoneUri.ToString(), managedPath,
                    "sppcopymove/Lists/userlinks"));
            }

            return null;
        }

        private bool IsValidWebApplication(SPWebApplication webApp)
        {
            try
            {
                // Only whether the feature exists matters. The parent SPSite of the first match is
                // disposed and the loop ends there.
                foreach (SPFeature feature in webApp.QueryFeatures(CopyMoveApplication.SiteFeatureId))
                {
                    ((SPSite)feature.Parent).Dispose();
                    return true;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // The feature is no longer registered on the farm level - forget about the web application
            }

            return false;
        }

        #endregion

        /// <summary>
        /// The user links list of a data store site: the list at the configured URL, or every
        /// links list of the site when the URL names the site only.
        /// </summary>
        internal class UserLinkList
        {
            /// <summary>
            /// Links whose content type id starts with this prefix are kept by the one-argument
            /// DeleteAll.
            /// </summary>
            private const string CopyMoveLinkContentTypePrefix = "0x010500AF0963FA69A646AA916D3E41284FC9A";

            private readonly ILog log = LogManager.GetLogger();

            internal UserLinkList(string listUrl)
            {
                this.ListUrl = listUrl;
            }

            internal string ListUrl { get; private set; }

            /// <summary>
            /// Deletes the links last changed more than <paramref name="days"/> days ago whose
            /// content type id starts with <paramref name="contentTypeIdPrefix"/> ("" for all).
            /// </summary>
            internal int DeleteAll(int days, string contentTypeIdPrefix)
            {
                // An empty prefix matches every item. A null prefix makes StartsWith throw on the
                // first item checked.
                return this.Delete(days, id => id.StartsWith(contentTypeIdPrefix, StringComparison.OrdinalIgnoreCase));
            }

            /// <summary>
            /// Deletes the plain links (the bookmarklet's, of no CopyMove link content type) last
            /// changed more than <paramref name="days"/> days ago.
            /// </summary>
            internal int DeleteAll(int days)
            {
                return this.Delete(days, id => !id.StartsWith(CopyMoveLinkContentTypePrefix, StringComparison.OrdinalIgnoreCase));
            }

            private int Delete(int days, Func<string, bool> matches)
            {
                int deleted = 0;
                using (var context = new AldaTec.Platform.BRIRERELContext(new Url(this.ListUrl)))
                {
                    // A URL that names a list processes only that list. Otherwise every list of
                    // the Links template in the web is processed.
                    var lists = context.List != null
                        ? new[] { context.List }
                        : context.Web.Lists.Cast<SPList>().Where(list => list.BaseTemplate == SPListTemplateType.Links).ToArray();
                    // The limit is in local time. With days = 30 it selects links modified more
                    // than 30 days ago. Zero selects everything modified before now, and a
                    // negative value moves the limit into the future.
                    DateTime limit = DateTime.Now.AddDays(-days);
                    foreach (SPList list in lists)
                    {
                        // IDs are collected into a list before any deletion, so the item
                        // collection is not changed while it is enumerated. A missing "Modified"
                        // converts to DateTime.MinValue and always counts as expired.
                        var expired = list.Items.Cast<SPListItem>()
                            .Where(item => matches(item.ContentTypeId.ToString()) && Convert.ToDateTime(item["Modified"]) < limit)
                            .Select(item => item.ID)
                            .ToList();
                        foreach (int id in expired)
                        {
                            list.GetItemById(id).Delete();
                            deleted++;
                        }
                    }
                }

                // The count covers all processed lists.
                this.log.Info(string.Format("Deleted {0} links older than {1} days from '{2}'", deleted, days, this.ListUrl));
                return deleted;
            }
        }
    }
}

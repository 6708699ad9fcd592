/*
 * Runs a one-time timer job that brings site collections up to date when the stored CopyMove
 * settings carry an older upgrade version. Enable stops any job with the same name and then
 * schedules a new run 30 seconds ahead on the local server. Execute ensures the CopyMove
 * application is initialized, then PerformUpgrade compares settings.UpgradeVersion with
 * CurrentVersion. Below 3, it upgrades the site feature in every online web application and
 * removes an obsolete web-application feature. Below 2, it also adds CopyMove permissions to the
 * levels in PermissionLevels on each site's root web. The settings are then saved at version 3, so
 * later runs only resave them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using AldaTec.Diagnostics;
using AldaTec.Platform.Administration;

namespace AldaTec.CopyMove.Administration
{
    /// <summary>
    /// SharePoint job definition for the CopyMove for SharePoint upgrade job. 
    /// </summary>
    public class UpgradeJob : BRIRERELTimerJob
    {
        /// <summary>
        /// The same name is used to create the job and to stop it in Disable, so re-enabling
        /// replaces the existing job rather than adding a second one.
        /// </summary>
        private const string JobName = "BRIRERELCopyMoveUpgrade";
        private readonly ILog Log = LogManager.GetLogger();
        /// <summary>
        /// Raising this value makes the feature upgrade run again on any farm whose stored
        /// UpgradeVersion is lower.
        /// </summary>
        private const int CurrentVersion = 3;

        /// <summary>
        /// The CopyMove permission levels: the resource key of each one's name and the CopyMove
        /// permissions it holds.
        /// </summary>
        internal static readonly KeyValuePair<string, SPBasePermissions>[] PermissionLevels =
        {
            new KeyValuePair<string, SPBasePermissions>("PermissionLevel_CopyMoveUser_Name", CopyMovePermissions.Copy | CopyMovePermissions.Move),
            new KeyValuePair<string, SPBasePermissions>("PermissionLevel_CopyMovePowerUser_Name", CopyMovePermissions.All)
        };

        /// <summary>
        /// Initializes a new instance of the UpgradeJob class.
        /// </summary>
        public UpgradeJob() { }

        /// <summary>
        /// Initializes a new instance of the UpgradeJob class.
        /// </summary>
        /// <param name="service">An SPService object that references the SPService for which this instance of the class is being used.</param>
        /// <param name="server">An SPServer object that references the server for which this instance of the class is being used.</param>
        public UpgradeJob(SPService service, SPServer server)
            : base(JobName, service, server, SPJobLockType.Job)
        {
            Title = "CopyMove for SharePoint - Upgrade site collections";
        }

        /// <summary>
        /// Executes the CopyMove for SharePoint upgrade job. 
        /// </summary>
        /// <param name="targetInstanceId">The ID of the job.</param>
        public override void Execute(Guid targetInstanceId)
        {
            try
            {
                // Initialization must happen before PerformUpgrade loads CopyMoveSettings.
                if (!CopyMoveApplication.IsInitialized)
                    CopyMoveApplication.Initialize();

                Log.Info("CopyMove for SharePoint - Starting upgrade of site collections");

                PerformUpgrade();

                Log.Info("CopyMove for SharePoint - Completed upgrade of site collections");
            }
            catch (Exception x)
            {
                Log.Error(x.ToString());
                // The exception is rethrown after logging, so the timer service records the run as
                // failed and the settings version is not advanced.
                throw;
            }
        }

        internal static void Enable()
        {
            Enable(SPFarm.Local.TimerService);
        }

        internal static void Disable()
        {
            Disable(SPFarm.Local.TimerService);
        }

        private static void Enable(SPService service)
        {
            // Stopping first means a repeated activation leaves at most one scheduled upgrade job
            // under JobName.
            Disable(service);

            // The one-time schedule uses local time; Update saves the job definition so the timer
            // service picks it up.
            new UpgradeJob(service, SPServer.Local) { Schedule = new SPOneTimeSchedule(DateTime.Now.AddSeconds(30)) }.Update();
        }

        private static void Disable(SPService service)
        {
            Stop(service, JobName);
        }

        private void PerformUpgrade()
        {
            CopyMoveSettings settings = CopyMoveSettings.Load();

            // Worked examples: stored version 1 runs both steps; stored version 2 runs only the
            // feature upgrade; stored version 3 runs neither. The check at 215 reads the old value
            // because the version is overwritten only afterwards.
            if (settings.UpgradeVersion < CurrentVersion)
            {
                Log.Info("Upgrading CopyMove from settings version {0} to {1}", settings.UpgradeVersion, CurrentVersion);
                UpgradeWebAppFeatures();
            }

            if (settings.UpgradeVersion < 2)
                UpgradePermissionLevels();

            settings.UpgradeVersion = CurrentVersion;
            settings.Update();

        }
        
        private void UpgradeWebAppFeatures()
        {
            foreach (SPWebApplication webapp in SPWebService.ContentService.WebApplications)
                if (webapp.Status == SPObjectStatus.Online)
                    UpgradeWebAppFeatures(webapp);
        }

        [SuppressMessage("SPCAF.Rules.BestPracticesGroup", "SPC052101:DoNotActivateFeaturesViaAPI", Justification = "By design - needed for upgrading CopyMove features.")]
        private void UpgradeWebAppFeatures(SPWebApplication webApp)
        {
            try
            {
                Guid siteFeatureId = new Guid("77c97729-3609-47ef-b3ad-959bc9e29167");
                // With needsUpgrade set to true, only site-scoped instances of this feature whose
                // version is behind the installed definition are returned.
                SPFeatureQueryResultCollection features = webApp.QueryFeatures(siteFeatureId, true);
                foreach (SPFeature feature in features)
                {
                    SPSite site = (SPSite)feature.Parent;
                    try
                    {
                        Log.Info("Upgrading feature {0} from version {1} to {2} on {3}",
                            feature.Definition.DisplayName,
                            feature.Version,
                            feature.Definition.Version,
                            site.Url);

                        feature.Upgrade(false);
                    }
                    catch (Exception x)
                    {
                        Log.Error("Error upgrading feature on site '{0}'", site.Url);
                        Log.Error(x.Message, x);
                    }
                    // The site returned as the feature parent is disposed here after use. An
                    // exception in Upgrade is logged above and the loop continues with the next site.
                    site.Dispose();
                }

                Guid webAppFeatureId = new Guid("77c97729-3609-47ef-b3ad-959bc9e29165");
                // The Features indexer returns null when the feature is not activated on this web
                // application, so removal happens only when it is present.
                if (webApp.Features[webAppFeatureId] != null)
                {
                    Log.Info("Removing obsolete feature BRIRERELCopyMoveWebApp on {0}", webApp.GetResponseUri(SPUrlZone.Default));
                    // The force flag removes the feature even if its deactivation code fails.
                    webApp.Features.Remove(webAppFeatureId, true);
                }
            }
            catch (ArgumentException x)
            {
                Log.Error(x.Message, x);
            }
            catch (InvalidOperationException x)
            {
                Log.Error(x.Message, x);
            }
            catch (SPException x)
            {
                Log.Error(x.Message, x);
            }
            catch (System.IO.IOException x)
            {
                Log.Error(x.Message, x);
            }
        }

        private void UpgradePermissionLevels()
        {
            foreach (SPWebApplication webapp in SPWebService.ContentService.WebApplications)
                if (webapp.Status == SPObjectStatus.Online)
                    UpgradePermissionLevels(webapp);
        }

        private void UpgradePermissionLevels(SPWebApplication webapp)
        {
            foreach (SPSite site in webapp.Sites)
            {
                string url = "";
                try
                {
                    // Read-only and read-locked site collections are skipped. The finally block
                    // still disposes them, because continue inside try runs finally first.
                    if (site.ReadOnly) continue;
                    if (site.IsReadLocked) continue;
                    // The url is captured after the lock checks, so an error raised before this
                    // point is logged with an empty URL.
                    url = site.Url;

                    SPWeb web = site.RootWeb;
                    foreach (KeyValuePair<string, SPBasePermissions> level in PermissionLevels)
                        UpgradePermissionLevel(web, level.Key, level.Value);
                }
                catch (Exception x)
                {
                    Log.Error("Error upgrading permission levels on site '{0}'", url);
                    Log.Error(x.Message, x);
                }
                finally
                {
                    site.Dispose();
                }
            }
        }

        /// <summary>
        /// If the role definition lookup throws SPException, such as when no level has that name,
        /// the error is ignored without logging, and the site is left unchanged for that level.
        /// </summary>
        private void UpgradePermissionLevel(SPWeb web, string resourceKey, SPBasePermissions addPermissions)
        {
            string roleName = GetPermissionLevelName(web, resourceKey);
            try
            {
                SPRoleDefinition role = web.RoleDefinitions[roleName];
                // The OR only adds bits and keeps the existing permissions. For example, the
                // CopyMove user level gains bits 56 and 57 (Copy and Move).
                role.BasePermissions |= addPermissions;
                role.Update();
                Log.Info("Upgraded the permission level '{0}' on '{1}'", roleName, web.Url);
            }
            catch (SPException)
            {
            }
        }

        internal static string GetPermissionLevelName(SPWeb web, string resourceKey)
        {
            // A language of 0 falls back to LCID 1033. The level name is read from resources in
            // the web's language, so it matches only if the level was created with the name for
            // that same language.
            System.Globalization.CultureInfo culture = web.Language > 0 ?
                new System.Globalization.CultureInfo((int)web.Language) :
                new System.Globalization.CultureInfo((int)1033);

            return Resources.GetString(resourceKey, culture);
        }
    }
}

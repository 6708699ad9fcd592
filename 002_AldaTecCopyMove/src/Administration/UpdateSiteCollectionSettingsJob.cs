/*
 * One-time timer job that adds missing permission levels to the root web of existing site
 * collections. Create stops any job of the same name and schedules a new one on the local server
 * for the current time. Execute initializes the application if needed, then visits each online web
 * application, whose site collections are handled one by one in the method below. Failures are
 * logged and rethrown, and the per-site loop catches nothing, so one site that throws stops the
 * whole run.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using AldaTec.Diagnostics;
using AldaTec.Platform;
using AldaTec.Platform.Administration;

namespace AldaTec.CopyMove.Administration
{
    public class UpdateSiteCollectionSettingsJob : BRIRERELTimerJob
    {
        public const string JobName = "BRIRERELCopyMoveEnsurePermissionLevels";

        private readonly ILog m_logger = LogManager.GetLogger();

        public UpdateSiteCollectionSettingsJob()
        {
        }

        public UpdateSiteCollectionSettingsJob(SPService service, SPServer server)
            : base(JobName, service, server, SPJobLockType.Job)
        {
            Title = "CopyMove for SharePoint - Update site collection settings";
        }

        public override void Execute(Guid targetInstanceId)
        {
            try
            {
                if (!CopyMoveApplication.IsInitialized)
                {
                    CopyMoveApplication.Initialize();
                }

                m_logger.Info("Starting update of site collection settings");

                UpdateSiteCollectionSettings();

                m_logger.Info("Completed update of site collection settings");
            }
            catch (Exception ex)
            {
                m_logger.Error(ex.ToString());
                throw;
            }
        }

        internal static void Create()
        {
            Create(SPFarm.Local.TimerService);
        }

        internal static void Remove()
        {
            Remove(SPFarm.Local.TimerService);
        }

        internal static Guid GetJobId()
        {
            // Looks the job up in the farm timer service by its fixed name.
            return GetJobId(SPFarm.Local.TimerService, JobName);
        }

        private static void Create(SPService service)
        {
            // Any job with this name is stopped before the new one is saved.
            Remove(service);

            // A one-time schedule set to the current time makes the job due immediately and never
            // repeats it.
            var timerJob = new UpdateSiteCollectionSettingsJob(service, SPServer.Local)
            {
                Schedule = new SPOneTimeSchedule(DateTime.Now)
            };

            timerJob.Update();
        }

        private static void Remove(SPService service)
        {
            Stop(service, JobName);
        }

        private static void UpdateSiteCollectionSettings()
        {
            foreach (var webApplication in SPWebService.ContentService.WebApplications)
            {
                // Web applications that are not online are skipped.
                if (webApplication.Status == SPObjectStatus.Online)
                {
                    UpdateSiteCollectionSettings(webApplication);
                }
            }
        }

        /// <summary>
        /// Gives the root web of each site collection that is neither read-only nor read-locked the
        /// CopyMove permission levels it lacks, named in the web's language, with their CopyMove
        /// permissions.
        /// </summary>
        private static void UpdateSiteCollectionSettings(SPWebApplication webApplication)
        {
            foreach (SPSite site in webApplication.Sites)
            {
                try
                {
                    // Checked before RootWeb is touched; skipped sites are still disposed by the
                    // finally block.
                    if (site.ReadOnly || site.IsReadLocked)
                    {
                        continue;
                    }

                    var web = site.RootWeb;
                    foreach (var level in UpgradeJob.PermissionLevels)
                    {
                        var name = UpgradeJob.GetPermissionLevelName(web, level.Key);
                        // Names are compared without case, so an existing level whose name differs
                        // only in case counts as present; existing levels are never changed, even
                        // if their permissions differ.
                        if (!web.RoleDefinitions.Cast<SPRoleDefinition>().Any(role => string.Equals(role.Name, name, StringComparison.OrdinalIgnoreCase)))
                        {
                            // The new level gets the base permissions paired with the key it was
                            // named from.
                            web.RoleDefinitions.Add(new SPRoleDefinition { Name = name, BasePermissions = level.Value });
                        }
                    }
                }
                finally
                {
                    // Disposes each enumerated site; its RootWeb is released along with it.
                    site.Dispose();
                }
            }
        }
    }
}

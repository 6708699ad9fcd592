namespace AldaTec.CopyMove.Administration {
    using System;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using AldaTec.Diagnostics;
    using AldaTec.Platform.Administration;

    /// <summary>
    /// Creates and executes a timer job for cleaning up the user links list.
    /// </summary>
    public class UserLinkListCleanupJob : BRIRERELTimerJob {
        private const string JobName = "BRIRERELCopyMoveUserLinkListCleanup";
        private const string JobTitle = "CopyMove for SharePoint - User links cleanup";

        private readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// Initializes a new instance of the <see cref="UserLinkListCleanupJob"/> class.
        /// </summary>
        public UserLinkListCleanupJob() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserLinkListCleanupJob"/> class.
        /// </summary>
        /// <param name="service">The service.</param>
        public UserLinkListCleanupJob(SPService service)
            : base(JobName, JobTitle, service, SPServer.Local, SPJobLockType.Job) { }

        private ILog Log {
            get { return this.log; }
        }

        /// <summary>
        /// When implemented in a derrived class, performs the work of the timer job.
        /// </summary>
        /// <param name="targetInstanceId">The identifier of the server instance to perform the work on.</param>
        public override void Execute(Guid targetInstanceId) {
            try {
                if (!CopyMoveApplication.IsInitialized) {
                    CopyMoveApplication.Initialize();
                }

                this.Log.Info("Starting user links cleanup");
                this.CleanupUserLinkLists();
                this.Log.Info("Completed user links cleanup");
            }
            catch (Exception ex) {
                // The error is logged and then rethrown, so the timer service still records the
                // run as failed.
                this.Log.Error(ex.ToString());

                throw;
            }
        }

        /// <summary>
        /// [Internal Use Only] Ensure timer job instances are pointing to the existing copies in memory.
        /// </summary>
        internal static void Register() {
            Register(SPFarm.Local.TimerService);
        }

        /// <summary>
        /// [Internal Use Only] Unregister timer jobs.
        /// </summary>
        internal static void Unregister() {
            Unregister(SPFarm.Local.TimerService);
        }

        private static void Register(SPService service) {
            // Any existing job with this name is stopped before a new one is registered, so
            // re-registering does not leave duplicates.
            Unregister(service);

            // Register
            UserLinkListCleanupJob job = new UserLinkListCleanupJob(service) {
                Schedule = new SPDailySchedule {
                    BeginHour = 1,
                    EndHour = 6
                }
            };

            job.Update();
        }

        private static void Unregister(SPService service) {
            Stop(service, UserLinkListCleanupJob.JobName);
        }

        private void CleanupUserLinkLists() {
            // The retention period comes from the stored settings and applies to every web
            // application.
            CopyMoveSettings settings = CopyMoveSettings.Load(SPFarm.Local);
            int retentionDays = settings.RecentDestinationLinksRetentionDays;

            this.CleanupUserLinkLists(retentionDays);
        }

        private void CleanupUserLinkLists(int retentionDays) {
            foreach (SPWebApplication webApplication in SPWebService.ContentService.WebApplications) {
                // Web applications that are not online are skipped.
                if (webApplication.Status == SPObjectStatus.Online) {
                    this.CleanupUserLinkLists(webApplication, retentionDays);
                }
            }
        }

        private void CleanupUserLinkLists(SPWebApplication webApplication, int retentionDays) {
            try {
                this.Log.Info("Deleting expired CopyMove destination links in the Web Application '" + webApplication.Name + "'");

                CopyMoveWebApplicationConfiguration config = CopyMoveWebApplicationConfiguration.Load(webApplication);
                // A web application with no configuration, or no links list URL, is skipped.
                if (!string.IsNullOrEmpty(config?.LinksListUrl)) {
                    using (var context = new AldaTec.Platform.BRIRERELContext(new Common.Url(config.LinksListUrl))) {
                        new LinksListManager(context.Site).ApplyDestinationLinksRetentionPolicy(context, retentionDays);
                    }
                }
            }
            catch (Exception ex) {
                // A failure in one web application is logged and does not stop the cleanup of the
                // others.
                this.Log.Error("Failed to trim CopyMove links for the Web Application " + webApplication.Name, ex);
            }
        }
    }
}

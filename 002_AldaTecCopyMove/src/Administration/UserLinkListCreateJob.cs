namespace AldaTec.CopyMove.Administration {
    using System;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using AldaTec.Diagnostics;
    using AldaTec.Platform.Administration;

    /// <summary>
    /// Creates and executes a timer job for ensuring the creation of the recent destination links.
    /// </summary>
    public class UserLinkListCreateJob : BRIRERELTimerJob {
        private const string OneTimeJobName = "BRIRERELCopyMoveLinksListCreate-OneTime";
        private const string DailyJobName = "BRIRERELCopyMoveLinksListCreate-Daily";
        private const string JobTitle = "CopyMove for SharePoint - Ensure user links list";

        private readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// Initializes a new instance of the <see cref="UserLinkListCreateJob"/> class.
        /// </summary>
        public UserLinkListCreateJob() { }

        private UserLinkListCreateJob(SPService service, string jobName)
            : base(jobName, JobTitle, service, SPServer.Local, SPJobLockType.Job) { }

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

                this.Log.Info("Starting creation of user links list");

                // Ensure that all web application user links lists are initialized.
                foreach (SPWebApplication webApplication in SPWebService.ContentService.WebApplications) {
                    if (webApplication.Status == SPObjectStatus.Online) {
                        // Runs for every online web application on each run, so
                        // CopyMoveSite.Create is expected to handle lists that already exist.
                        CopyMoveSite.Create(webApplication);
                    }
                }

                this.Log.Info("Completed creation of user links list");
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
            // Registers both the one-time and the daily job. Each step stops any existing job of
            // the same name first.
            Register(SPFarm.Local.TimerService);
            RegisterDaily(SPFarm.Local.TimerService);
        }

        /// <summary>
        /// [Internal Use Only] Unregister timer jobs.
        /// </summary>
        internal static void Unregister() {
            Unregister(SPFarm.Local.TimerService);
        }

        private static void Register(SPService service) {
            Stop(service, UserLinkListCreateJob.OneTimeJobName);

            // Register
            UserLinkListCreateJob job = new UserLinkListCreateJob(service, UserLinkListCreateJob.OneTimeJobName) {
                Schedule = new SPOneTimeSchedule {
                    Time = DateTime.Now.AddMinutes(15) // Never run the prereq job within the first 15 minutes. We don't expect an initial CopyMove request to get sent out in that time. This will help get all web applications and sites (site collections) initialized.
                }
            };

            job.Update();
        }

        private static void RegisterDaily(SPService service) {
            Stop(service, DailyJobName);

            // Daily runs start between 5:00 and 7:10.
            UserLinkListCreateJob job = new UserLinkListCreateJob(service, DailyJobName) {
                Schedule = new SPDailySchedule {
                    BeginHour = 5,
                    EndHour = 7,
                    BeginMinute = 0,
                    EndMinute = 10
                }
            };

            job.Update();
        }

        /// <summary>
        /// Both job names are stopped, so neither the one-time job nor the daily job is left
        /// behind.
        /// </summary>
        private static void Unregister(SPService service) {
            Stop(service, OneTimeJobName);
            Stop(service, DailyJobName);
        }
    }
}

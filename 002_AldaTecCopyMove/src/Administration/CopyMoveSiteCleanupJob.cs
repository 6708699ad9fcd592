/*
 * Registers a farm timer job that runs once a day between 1 and 6 o'clock and trims old entries
 * from the UserLinks list of each web application's CopyMove site. CreateJobInstance and
 * RemoveJobInstance set up and tear down the schedule. The timer service calls Execute, which
 * reads the retention period from the farm's CopyMoveSettings and then visits every web
 * application that is not disabled. A deletion failure in one list is logged and the loop goes on,
 * while any other failure is logged and rethrown.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using AldaTec.CopyMove.Administration;
using AldaTec.Platform.Administration;
using AldaTec.Diagnostics;

namespace AldaTec.CopyMove.Administration
{
    /// <summary />
    public class CopyMoveSiteCleanupJob : BRIRERELTimerJob
    {
        #region Fields

        /// <summary>
        /// Name of the registered definition, also handed to Stop when the job is removed or
        /// recreated.
        /// </summary>
        private const string JobName = "BRIRERELCopyMoveSiteCleanup";
        private const string Title = "CopyMove for SharePoint - Cleanup data store site";

        private readonly ILog _log = LogManager.GetLogger();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyMoveSiteCleanupJob"/>
        /// class.
        /// </summary>
        public CopyMoveSiteCleanupJob()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyMoveSiteCleanupJob"/>
        /// class.
        /// </summary>
        /// <param name="service">The service.</param>
        public CopyMoveSiteCleanupJob(SPService service)
            : base(JobName, Title, service, SPServer.Local, SPJobLockType.Job)
        {
        }

        #endregion

        #region Properties

        private ILog Log
        {
            get { return _log; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs the method of the job instance on the target server.
        /// </summary>
        /// <param name="targetInstanceId">The target instance id.</param>
        public override void Execute(Guid targetInstanceId)
        {
            try
            {
                // Initialize runs only when IsInitialized is false, so later runs in the same
                // process reuse the existing setup.
                if (!CopyMoveApplication.IsInitialized)
                {
                    CopyMoveApplication.Initialize();
                }

                Log.Info("Starting user links cleanup");

                CopyMoveLogData();

                Log.Info("Completed user links cleanup");
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                // Rethrowing after logging lets the timer service record the run as failed rather
                // than completed.
                throw;
            }
        }

        internal static void CreateJobInstance()
        {
            CreateJobInstance(SPFarm.Local.TimerService);
        }

        internal static void RemoveJobInstance()
        {
            RemoveJobInstance(SPFarm.Local.TimerService);
        }

        private static void CreateJobInstance(SPService service)
        {
            // Calls RemoveJobInstance first, so a repeated call stops the job under JobName before
            // a new definition with that name is saved.
            RemoveJobInstance(service);

            var job = new CopyMoveSiteCleanupJob(service);
            // SharePoint picks a start time inside the 1 to 6 window each day, and the Job lock
            // type set in the constructor means one server runs each occurrence.
            var schedule = new SPDailySchedule
                           {
                               BeginHour = 1,
                               EndHour = 6
                           };
            job.Schedule = schedule;
            // Nothing is registered until Update persists the definition with its schedule.
            job.Update();
        }

        private static void RemoveJobInstance(SPService service)
        {
            Stop(service, JobName);
        }

        private void CopyMoveLogData()
        {
            // Get the setting for RecentDestinationLinksRetentionDays
            CopyMoveSettings settings = CopyMoveSettings.Load(SPFarm.Local);

            // The settings are loaded again on every run, so a changed retention value takes
            // effect at the next run without re-registering the job.
            CleanupUserLinks(settings.RecentDestinationLinksRetentionDays);
        }

        private void CleanupUserLinks(int retentionDays)
        {
            // Get all web applications
            SPWebApplicationCollection webApplications = SPWebService.ContentService.WebApplications;
            foreach (SPWebApplication webApplication in webApplications)
            {
                // Only Disabled web applications are skipped; any other status is processed.
                if (webApplication.Status != SPObjectStatus.Disabled)
                {
                    // TryOpen yields null for a web application without a CopyMove site, and that
                    // application is passed over rather than treated as an error.
                    CopyMoveSite copyMoveSite = CopyMoveSite.TryOpen(webApplication);
                    if (copyMoveSite != null)
                    {
                        // A retention of 0 or less skips this age-based pass, but the one-day pass
                        // below still runs.
                        if (retentionDays > 0)
                        {
                            // When a retention period is set then clean items older than retentionDays.
                            try
                            {
                                copyMoveSite.UserLinks.DeleteAll(retentionDays, "");
                            }
                            catch (Exception e)
                            {
                                // The error is logged and not rethrown, so the one-day pass and
                                // the remaining web applications still run.
                                Log.Error(String.Format("Error deleting items in the list '{0}'", copyMoveSite.UserLinks.ListUrl), e);
                            }
                        }

                        // Make sure everything is deleted that was created more than a day ago. Those are old 
                        // bookmarklet links
                        try
                        {
                            // This pass runs whatever retentionDays is and has its own try block,
                            // so a failure here is logged and the loop moves on to the next web
                            // application.
                            copyMoveSite.UserLinks.DeleteAll(1);
                        }
                        catch (Exception e)
                        {
                            Log.Error(String.Format("Error deleting items in the list '{0}'", copyMoveSite.UserLinks.ListUrl), e);
                        }
                    }
                }
            }
        }

        #endregion
    }
}

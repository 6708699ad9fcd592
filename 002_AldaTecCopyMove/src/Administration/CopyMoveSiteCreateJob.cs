/*
 * Registers two timer jobs that both call CopyMoveSite.EnsureAll. One runs once, five minutes
 * after setup, and the other runs daily in a window from 5:00 to 7:10. CreateJobInstance sets up
 * both under separate names and stops any earlier job of the same name first, and
 * RemoveJobInstance stops both. Each run initializes CopyMoveApplication if needed, logs its start
 * and end, and logs and rethrows any exception.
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
    public class CopyMoveSiteCreateJob : BRIRERELTimerJob
    {
        #region Fields

        /// <summary>
        /// The two schedules use different names so each can be stopped on its own, while both
        /// share one Title.
        /// </summary>
        private const string RecreateDataJobNameOneTime = "BRIRERELCopyMoveSiteCreate-OneTime";
        private const string RecreateDataJobNameDaily = "BRIRERELCopyMoveSiteCreate-Daily";
        private const string Title = "CopyMove for SharePoint - Ensure data store site";

        private readonly ILog _log = LogManager.GetLogger();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyMoveSiteCreateJob"/> class.
        /// </summary>
        public CopyMoveSiteCreateJob()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyMoveSiteCreateJob"/> class.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="name">The name.</param>
        private CopyMoveSiteCreateJob(SPService service, string name)
            : base(name, Title, service, SPServer.Local, SPJobLockType.Job)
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
                // Initialize runs only when IsInitialized is false, so repeated runs in one
                // process skip it.
                if (!CopyMoveApplication.IsInitialized)
                {
                    CopyMoveApplication.Initialize();
                }

                Log.Info("Starting creation of CopyMove site");

                CopyMoveSite.EnsureAll();

                Log.Info("Completed creation of CopyMove site");
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                // Rethrowing after logging leaves the run marked as failed by the timer service.
                throw;
            }
        }


        /// <summary>
        /// Setup entry point that places both jobs on the local farm's timer service.
        /// </summary>
        internal static void CreateJobInstance()
        {
            SPFarm farm = SPFarm.Local;
            CreateJobInstance(farm.TimerService);
            // The daily job is created after the one-time job, and each first stops its own name,
            // so calling this again replaces both rather than only one.
            CreateJobDailyInstance(farm.TimerService);
        }

        internal static void RemoveJobInstance()
        {
            RemoveJobInstance(SPFarm.Local.TimerService);
        }

        private static void CreateJobInstance(SPService service)
        {
            // Only the one-time name is stopped here, and CreateJobDailyInstance handles the daily
            // name separately.
            Stop(service, RecreateDataJobNameOneTime);

            // Create a one-time job that runs in 5 minutes

            var job = new CopyMoveSiteCreateJob(service, RecreateDataJobNameOneTime);
            // DateTime.Now is the clock of the server running this code, so a call at 10:00
            // schedules a single run at 10:05.
            var schedule = new SPOneTimeSchedule
                           {
                               Time = DateTime.Now.AddMinutes(5)
                           };
            job.Schedule = schedule;
            job.Update();
        }

        private static void CreateJobDailyInstance(SPService service)
        {
            Stop(service, RecreateDataJobNameDaily);

            // Run the job daily between 5:00 AM and 7:10 AM

            var job = new CopyMoveSiteCreateJob(service, RecreateDataJobNameDaily);
            // EndHour and EndMinute together bound the window, so an EndMinute of 10 lets the
            // start fall up to ten minutes past 7. Under the Job lock type one server runs each
            // occurrence.
            var schedule = new SPDailySchedule
                           {
                               BeginHour = 5,
                               EndHour = 7,
                               BeginMinute = 0,
                               EndMinute = 10
                           };
            job.Schedule = schedule;
            job.Update();
        }

        /// <summary>
        /// Both names are stopped because CreateJobInstance registers one job under each of them.
        /// </summary>
        private static void RemoveJobInstance(SPService service)
        {
            // Remove one-time site re-creation
            Stop(service, RecreateDataJobNameOneTime);

            // Remove daily site re-creation
            Stop(service, RecreateDataJobNameDaily);
        }

        #endregion
    }
}

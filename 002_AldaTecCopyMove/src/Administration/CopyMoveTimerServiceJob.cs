/*
 * Schedules, for each farm server, a one-time job that calls OWSTimerConfig.UpdateConfigFile with
 * the CopyMove workflow assembly so that server's timer configuration file is updated.
 * CreateJobInstances walks the farm's servers and skips those whose role is Invalid. For each
 * remaining server it deletes any job already registered under that server's name and schedules a
 * new one two minutes later. RemoveJobInstances deletes the same per-server jobs. The jobs take no
 * lock, so each instance runs on the server it was bound to.
 */
using System;
using System.Linq;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using AldaTec.Diagnostics;
using AldaTec.Platform.Administration;

namespace AldaTec.CopyMove.Administration
{
    /// <summary />
    public class CopyMoveTimerServiceJob : BRIRERELTimerJob
    {
        #region Fields

        /// <summary>
        /// This is a base name only, and every server's job gets the server's Id appended to it.
        /// </summary>
        private const string JobName = "BRIRERELCopyMoveTimerServiceConfig";
        private const string Title = "CopyMove for SharePoint - Timer service configuration";

        private readonly ILog _log = LogManager.GetLogger();

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyMoveTimerServiceJob"/>
        /// class.
        /// </summary>
        public CopyMoveTimerServiceJob()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CopyMoveTimerServiceJob"/>
        /// class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="service">The service.</param>
        /// <param name="server">The server.</param>
        public CopyMoveTimerServiceJob(string name, SPService service, SPServer server)
            : base(name, Title, service, server, SPJobLockType.None)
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
                // Initialize runs only when IsInitialized is false.
                if (!CopyMoveApplication.IsInitialized)
                {
                    CopyMoveApplication.Initialize();
                }

                Log.Info("Starting timer service configuration");

                UpdateConfigVars();

                Log.Info("Completed timer service configuration");
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                // The exception is logged and rethrown so the timer service records the failure.
                throw;
            }
        }

        internal static void CreateJobInstances()
        {
            SPFarm farm = SPFarm.Local;
            SPService service = farm.TimerService;

            foreach (SPServer server in farm.Servers)
            {
                // Servers with the Invalid role are skipped both here and in RemoveJobInstances,
                // so the two loops cover the same set of servers.
                if (server.Role != SPServerRole.Invalid)
                {
                    // A server whose Id is a Guid g gets the name JobName-g, which keeps
                    // per-server definitions from colliding and lets removal find each one again.
                    string jobName = $"{JobName}-{server.Id}";

                    // Remove the job if it exists
                    service.JobDefinitions
                           .FirstOrDefault(j => String.Equals(j.Name, jobName, StringComparison.OrdinalIgnoreCase))?.Delete();

                    // Create the job on the server
                    var job = new CopyMoveTimerServiceJob(jobName, service, server);
                    // The job runs once, two minutes after this call by the local clock, and does
                    // not repeat, so CreateJobInstances has to be called again to reapply the
                    // change.
                    job.Schedule =
                        new SPOneTimeSchedule(DateTime.Now.AddMinutes(2));
                    // Update saves the definition under the timer service and bound to this
                    // server.
                    job.Update();
                }
            }
        }

        /// <summary>
        /// Names are matched case-insensitively, as during creation. When a server has no job,
        /// FirstOrDefault returns null and the ?. operator skips Delete.
        /// </summary>
        internal static void RemoveJobInstances()
        {
            SPFarm farm = SPFarm.Local;
            SPService service = farm.TimerService;

            foreach (SPServer server in farm.Servers)
            {
                if (server.Role != SPServerRole.Invalid)
                {
                    string jobName = $"{JobName}-{server.Id}";

                    // Remove the job if it exists
                    service.JobDefinitions
                           .FirstOrDefault(j => String.Equals(j.Name, jobName, StringComparison.OrdinalIgnoreCase))?.Delete();
                }
            }
        }

        private void UpdateConfigVars()
        {
            // The assembly's full name, its short name and a wildcard are passed to
            // UpdateConfigFile, and its boolean result controls the log entry below.
            bool updated = OWSTimerConfig.UpdateConfigFile("AldaTec.CopyMove.Workflow, Version=4.0.0.0, Culture=neutral, PublicKeyToken=9e95445247029289", "AldaTec.CopyMove.Workflow",
                                                               "*");

            // A false result writes nothing. A true result logs the local server's name, which is
            // the server this unlocked job was bound to.
            if (updated)
                Log.Info("CopyMove updated OWSTIMER.EXE.CONFIG on server {0}", SPServer.Local.Name);
        }

        #endregion
    }
}

namespace AldaTec.Platform.Administration
{
    using System;
    using System.Collections.Generic;

    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Base of the platform's and the products' timer jobs: initializes the platform before a job
    /// runs, and finds or removes the jobs of a service by name.
    /// </summary>
    public abstract class BRIRERELTimerJob : SPJobDefinition
    {
        #region Construction

        /// <summary>
        /// Used by the farm configuration to rebuild the job from storage.
        /// </summary>
        protected BRIRERELTimerJob()
        {
        }

        protected BRIRERELTimerJob(string name, SPService service, SPServer server, SPJobLockType lockType)
            : base(name, service, server, lockType)
        {
        }

        protected BRIRERELTimerJob(string name, string title, SPService service, SPServer server, SPJobLockType lockType)
            : base(name, service, server, lockType)
        {
            this.Title = title;
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Initializes the platform (logging, license) in the timer service's process before the job
        /// does its work.
        /// </summary>
        public override void Execute(Guid targetInstanceId)
        {
            if (!BRIRERELPlatformApplication.IsPlatformInitialized)
            {
                BRIRERELPlatformApplication.InitializePlatform();
            }
        }

        #endregion

        #region Static protected methods

        /// <summary>
        /// Deletes every job of the service named <paramref name="jobName"/>.
        /// </summary>
        protected static void Stop(SPService service, string jobName)
        {
            List<SPJobDefinition> jobs = new List<SPJobDefinition>();
            foreach (SPJobDefinition job in service.JobDefinitions)
            {
                if (job != null && string.Equals(job.Name, jobName, StringComparison.OrdinalIgnoreCase))
                {
                    jobs.Add(job);
                }
            }

            foreach (SPJobDefinition job in jobs)
            {
                job.Delete();
            }
        }

        /// <summary>
        /// Gives the id of the service's job named <paramref name="jobName"/>, or <see cref="Guid.Empty"/>
        /// when there is none.
        /// </summary>
        protected static Guid GetJobId(SPService service, string jobName)
        {
            foreach (SPJobDefinition job in service.JobDefinitions)
            {
                if (job != null && string.Equals(job.Name, jobName, StringComparison.OrdinalIgnoreCase))
                {
                    return job.Id;
                }
            }

            return Guid.Empty;
        }

        #endregion
    }
}

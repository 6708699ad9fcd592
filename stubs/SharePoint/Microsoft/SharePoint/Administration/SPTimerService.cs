// Stand-in for SharePoint Server 2013: the timer service, which runs the job definitions when due.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>The farm's timer service (SPTimerV4).</summary>
    public sealed class SPTimerService : SPService
    {
        public SPTimerService()
        {
        }

        internal SPTimerService(SPFarm farm)
            : base("SPTimerV4", farm)
        {
        }

        /// <summary>Every job definition of the farm: under the timer service, other services and the web applications.</summary>
        internal static IEnumerable<SPJobDefinition> AllJobDefinitions(SPFarm farm)
        {
            foreach (SPService service in farm.Services)
            {
                foreach (SPJobDefinition job in service.JobDefinitions)
                {
                    yield return job;
                }

                SPWebService webService = service as SPWebService;
                if (webService != null)
                {
                    foreach (SPWebApplication application in webService.WebApplications)
                    {
                        foreach (SPJobDefinition job in application.JobDefinitions)
                        {
                            yield return job;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// STAND-IN ONLY: runs, as the timer service does, every enabled job definition that is due at
        /// <paramref name="now"/> (its schedule's next occurrence after its last run, or after it was
        /// scheduled, has come) by calling its Execute; records the run; a one-time job is deleted after
        /// it ran. Returns the jobs that ran. A job's exception is recorded in its Properties and rethrown
        /// only after the other jobs ran.
        /// </summary>
        public static IList<SPJobDefinition> RunDueJobs(DateTime now)
        {
            List<SPJobDefinition> ran = new List<SPJobDefinition>();
            SPFarm farm = SPFarm.Local;
            if (farm == null)
            {
                return ran;
            }

            List<Exception> errors = new List<Exception>();
            foreach (SPJobDefinition job in AllJobDefinitions(farm).ToList())
            {
                if (!job.IsDisabled && job.IsDue(now))
                {
                    try
                    {
                        job.RunAsTimer(now);
                    }
                    catch (Exception e)
                    {
                        errors.Add(e);
                    }

                    ran.Add(job);
                }
            }

            if (errors.Count > 0)
            {
                throw new AggregateException("A timer job failed.", errors);
            }

            return ran;
        }
    }
}

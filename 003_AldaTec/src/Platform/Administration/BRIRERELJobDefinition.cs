/*
 * Abstract base for timer jobs that passes its constructor arguments unchanged to SPJobDefinition
 * and gives subclasses a static helper that deletes jobs by name from the farm's timer service.
 */
using Microsoft.SharePoint.Administration;
using System.Threading;

namespace AldaTec.Platform.Administration
{
    public abstract class BRIRERELJobDefinition : SPJobDefinition
    {
        public BRIRERELJobDefinition() : base() { }
        public BRIRERELJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType) : 
            base(name, service, server, lockType) { }
        public BRIRERELJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType) : 
            base(name, webApplication, server, lockType) { }

        protected static void DeleteTimerJob(SPFarm farm, string jobName)
        {
            foreach (SPJobDefinition jd in farm.TimerService.JobDefinitions)
            {
                // Null entries are skipped, and the == match is ordinal and case-sensitive, so any
                // job whose name is exactly jobName is deleted, not only the first, with a 250 ms
                // pause after each.
                if (jd != null && jd.Name == jobName)
                {
                    jd.Delete();
                    Thread.Sleep(250);
                }
            }
        }
   }
}

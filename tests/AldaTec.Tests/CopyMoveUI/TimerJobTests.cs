using System;
using System.IO;
using System.Linq;
using AldaTec.CopyMove.Administration;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Xunit;

namespace AldaTec.Tests.CopyMoveUI
{
    /// <summary>
    /// The timer jobs of the data store and the timer service, as the farm feature registers them and
    /// the timer service runs them.
    /// </summary>
    [Collection("SharePoint farm")]
    public class TimerJobTests : IDisposable
    {
        private readonly string folder;

        public TimerJobTests()
        {
            this.folder = Path.Combine(Path.GetTempPath(), "cmui-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.folder);
            SPFarm.Create(Path.Combine(this.folder, "farm.bin"));
        }

        public void Dispose()
        {
            try { Directory.Delete(this.folder, true); } catch (IOException) { }
        }

        [Fact]
        public void TheTwoLinkCleanupJobsAreRegisteredSideBySide()
        {
            LinksListCleanupJob.Create();
            UserLinkListCleanupJob.Register();

            string[] names = SPFarm.Local.TimerService.JobDefinitions.Select(job => job.Name).ToArray();
            Assert.Contains("BRIRERELCopyMoveLinksListCleanup", names);
            Assert.Contains("BRIRERELCopyMoveUserLinkListCleanup", names);
        }

        [Fact]
        public void TheTimerServiceJobAuthorisesTheWorkflowActionsOnceInTheTimerConfiguration()
        {
            CopyMoveTimerServiceJob.CreateJobInstances();
            SPJobDefinition job = SPFarm.Local.TimerService.JobDefinitions.First(j => j.Name.StartsWith("BRIRERELCopyMoveTimerServiceConfig-"));

            job.Execute(Guid.Empty);
            job.Execute(Guid.Empty);

            string config = File.ReadAllText(SPUtility.GetVersionedGenericSetupPath(@"BIN\OWSTIMER.EXE.CONFIG", 15));
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(config, "<authorizedType "));
            Assert.Contains("Assembly=\"AldaTec.CopyMove.Workflow, Version=4.0.0.0, Culture=neutral, PublicKeyToken=9e95445247029289\"", config);
        }
    }
}

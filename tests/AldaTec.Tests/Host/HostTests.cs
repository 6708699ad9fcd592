/*
 * Deploys the solution into a fresh farm for each test and checks what the feature receivers leave
 * behind: features on the content service, timer jobs, the workflow assembly authorised in
 * web.config and the ACTIONS file in the hive. A second test runs the temporary files cleanup job
 * against files aged by hand. The constructor does the whole deployment, so each test starts from
 * a deployed farm in its own temp folder, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AldaTec.CopyMove;
using AldaTec.CopyMove.Administration;
using AldaTec.Host;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace AldaTec.Tests.Host
{
    /// <summary>
    /// The host deploys the solution to a new farm as SharePoint does (features installed and
    /// activated through their receivers) and runs the jobs they schedule.
    /// </summary>
    [Collection("SharePoint farm")]
    public class HostTests : IDisposable
    {
        private readonly string folder;
        private readonly HostSettings settings;
        private readonly IList<string> failedFeatures;

        public HostTests()
        {
            this.folder = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N"));
            // This is set before OpenOrCreate so that the farm file named by SPFARM_FILE lies
            // inside this test's own folder.
            Environment.SetEnvironmentVariable("SPFARM_FILE", Path.Combine(this.folder, "farm.dat"));
            // Each port comes from FreePort, which asks the OS for an unused loopback port instead
            // of using a fixed number.
            this.settings = HostSettings.Read(new[] { "--port", FreePort().ToString(), "--admin-port", FreePort().ToString() });
            HostFarm.OpenOrCreate(this.settings);
            // Deploy returns the features that failed, and the first test expects the list to be
            // empty.
            this.failedFeatures = Deployer.Deploy(this.settings);
        }

        public void Dispose()
        {
            // Cleanup is best effort: an IOException, such as a file still held open, leaves the
            // folder in place rather than failing the test.
            try { Directory.Delete(this.folder, true); } catch (IOException) { }
        }

        [Fact]
        public void DeployActivatesTheFarmFeaturesWhoseReceiversScheduleTheJobsAndAuthorizeTheWorkflowActions()
        {
            Assert.Empty(this.failedFeatures);
            Assert.NotNull(SPWebService.ContentService.Features[new Guid("29b6c2a6-1cbf-4291-b0b3-b651e1830b47")]);
            Assert.NotNull(SPWebService.ContentService.Features[new Guid("39626f0d-52ad-46f0-902e-ac3d8551312b")]);
            // Jobs are matched by name. Two of the names come from the job classes' constants and
            // the other two are literal strings.
            string[] jobs = SPFarm.Local.TimerService.JobDefinitions.Select(j => j.Name).ToArray();
            Assert.Contains("BRIRERELPostInstall", jobs);
            Assert.Contains(TemporaryFilesCleanupJob.JobName, jobs);
            Assert.Contains(LinksListCleanupJob.JobName, jobs);
            Assert.Contains("BRIRERELCopyMoveUpgrade", jobs);

            // web.config is read from the site folder of the content port, which is where the
            // authorizedType entry for the workflow assembly is expected.
            string webConfig = File.ReadAllText(Path.Combine(this.settings.SiteFolder(this.settings.ContentPort), "web.config"));
            Assert.Contains("<authorizedType Assembly=\"AldaTec.CopyMove.Workflow, Version=4.0.0.0", webConfig);
            Assert.True(File.Exists(Path.Combine(this.settings.HiveFolder, "TEMPLATE", "1033", "Workflow", "AldaTecCopyMove.ACTIONS")));
        }

        [Fact]
        public void DueTemporaryFilesCleanupJobDeletesOnlyExpiredFilesAndFolders()
        {
            // The setting points at a folder inside this test's temp folder, so the job only sees
            // files made here. Update stores the setting in the farm before the job runs.
            string temp = Path.Combine(this.folder, "temp");
            CopyMoveSettings copyMoveSettings = CopyMoveSettings.Load(SPFarm.Local);
            copyMoveSettings.TemporaryFilesLocation = temp;
            copyMoveSettings.Update();
            string oldFolder = Path.Combine(temp, "old-transaction");
            Directory.CreateDirectory(oldFolder);
            File.WriteAllText(Path.Combine(oldFolder, "item.xml"), "x");
            string oldFile = Path.Combine(temp, "old.zip");
            string newFile = Path.Combine(temp, "new.zip");
            File.WriteAllText(oldFile, "x");
            File.WriteAllText(newFile, "x");
            // Mono takes a file's creation time from the earlier of its change and write times.
            File.SetLastWriteTimeUtc(oldFile, DateTime.UtcNow.AddHours(-7));
            // The folder is set 13 hours back and old.zip 7 hours back, and the test expects both
            // to be removed. new.zip keeps its current time and must survive.
            Directory.SetLastWriteTimeUtc(oldFolder, DateTime.UtcNow.AddHours(-13));

            SPJobDefinition job = SPFarm.Local.TimerService.JobDefinitions.Single(j => j.Name == TemporaryFilesCleanupJob.JobName);
            // RunNow marks the job due, and RunDueJobs runs the due jobs, so the files can be
            // checked right after.
            job.RunNow();
            SPTimerService.RunDueJobs(DateTime.Now);

            Assert.False(File.Exists(oldFile));
            Assert.False(Directory.Exists(oldFolder));
            Assert.True(File.Exists(newFile));
        }

        internal static int FreePort()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped at once so the number
            // can be handed to the host.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}

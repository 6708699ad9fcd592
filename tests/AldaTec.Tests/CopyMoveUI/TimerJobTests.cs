/*
 * Checks that the farm feature's timer jobs get registered and do their work, each test against a
 * farm stored in farm.bin inside its own temporary folder. The constructor builds that farm and
 * the tests reach it through SPFarm.Local. Two tests only look at the job names the timer service
 * lists. The others run the jobs, either directly through Execute or through
 * SPTimerService.RunDueJobs, and then read back the timer configuration file, the farm settings
 * and the site's features and permission levels. Dispose deletes the folder and with it the farm.
 */
using System;
using System.IO;
using System.Linq;
using AldaTec.CopyMove;
using AldaTec.CopyMove.Administration;
using Microsoft.SharePoint;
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
            // The "N" format gives 32 hex digits without hyphens, so every test instance gets a
            // folder of its own and no farm.bin is shared between tests.
            this.folder = Path.Combine(Path.GetTempPath(), "cmui-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.folder);
            SPFarm.Create(Path.Combine(this.folder, "farm.bin"));
        }

        public void Dispose()
        {
            // Deletes recursively. Only IOException is swallowed, so a file still held open does
            // not fail a test that passed, while other exceptions still propagate.
            try { Directory.Delete(this.folder, true); } catch (IOException) { }
        }

        [Fact]
        public void TheTwoLinkCleanupJobsAreRegisteredSideBySide()
        {
            LinksListCleanupJob.Create();
            UserLinkListCleanupJob.Register();

            // Contains is used rather than equality, so other jobs may be registered as well.
            string[] names = SPFarm.Local.TimerService.JobDefinitions.Select(job => job.Name).ToArray();
            Assert.Contains("BRIRERELCopyMoveLinksListCleanup", names);
            Assert.Contains("BRIRERELCopyMoveUserLinkListCleanup", names);
        }

        [Fact]
        public void TheTimerServiceJobAuthorisesTheWorkflowActionsOnceInTheTimerConfiguration()
        {
            CopyMoveTimerServiceJob.CreateJobInstances();
            // The job name carries more text after the dash, so the job is matched by its prefix.
            // First throws if no such job was created.
            SPJobDefinition job = SPFarm.Local.TimerService.JobDefinitions.First(j => j.Name.StartsWith("BRIRERELCopyMoveTimerServiceConfig-"));

            // Running the job twice checks that a second run adds no second entry to the
            // configuration.
            job.Execute(Guid.Empty);
            job.Execute(Guid.Empty);

            string config = File.ReadAllText(SPUtility.GetVersionedGenericSetupPath(@"BIN\OWSTIMER.EXE.CONFIG", 15));
            // Exactly one "<authorizedType " element must be present after both runs.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(config, "<authorizedType "));
            Assert.Contains("Assembly=\"AldaTec.CopyMove.Workflow, Version=4.0.0.0, Culture=neutral, PublicKeyToken=9e95445247029289\"", config);
        }

        [Fact]
        public void TheUpgradeJobUpgradesTheSiteFeatureAndGivesTheCopyMovePermissionLevelsTheirBits()
        {
            // The site feature was activated in an older version; the solution now brings version 4.
            string manifest = Path.Combine(LegacyPages.LegacyPageHost.FindSolutionFolder(AppDomain.CurrentDomain.BaseDirectory), "002_AldaTecCopyMove", "Features", "CopyMoveSite", "Feature.xml");
            string oldManifest = Path.Combine(this.folder, "CopyMoveSite", "Feature.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(oldManifest));
            File.WriteAllText(oldManifest, File.ReadAllText(manifest).Replace("Version=\"4.0.0.0\"", "Version=\"3.0.0.0\""));
            SPFarm.Local.FeatureDefinitions.Add(oldManifest, Guid.Empty, false);
            SPWebApplication app = SPWebApplication.Create(SPWebService.ContentService, "Content", new Uri("http://localhost:18282/"), this.folder);
            using (SPSite site = app.Sites.Add("/", "Team Site", "", 1033, "STS#0", "SHAREPOINT\\system", "System Account", ""))
            {
                site.Features.Add(CopyMoveApplication.SiteFeatureId, true);
                foreach (string name in new[] { "CopyMove User", "CopyMove Power User" })
                {
                    // The levels start with ViewListItems only, so the asserts below show that the
                    // job adds its bits without dropping existing ones.
                    site.RootWeb.RoleDefinitions.Add(new SPRoleDefinition { Name = name, BasePermissions = SPBasePermissions.ViewListItems });
                }
            }
            // Registers the version 4 manifest under the same id once the site is set up, which
            // leaves the activated feature behind its definition.
            SPFarm.Local.FeatureDefinitions.Add(manifest, Guid.Empty, true);

            UpgradeJob.Enable();
            // Passing a time one minute ahead makes jobs scheduled for now count as due.
            SPTimerService.RunDueJobs(DateTime.Now.AddMinutes(1));

            Assert.Equal(3, CopyMoveSettings.Load(SPFarm.Local).UpgradeVersion);
            using (SPSite site = new SPSite("http://localhost:18282/"))
            {
                Assert.Equal(new Version(4, 0, 0, 0), site.Features[CopyMoveApplication.SiteFeatureId].Version);
                // User: ViewListItems kept, plus Copy and Move. Power User: ViewListItems plus
                // All.
                Assert.Equal(SPBasePermissions.ViewListItems | CopyMovePermissions.Copy | CopyMovePermissions.Move, site.RootWeb.RoleDefinitions["CopyMove User"].BasePermissions);
                Assert.Equal(SPBasePermissions.ViewListItems | CopyMovePermissions.All, site.RootWeb.RoleDefinitions["CopyMove Power User"].BasePermissions);
            }
        }

        [Fact]
        public void TheEnsurePermissionLevelsJobGivesASiteCollectionTheCopyMovePermissionLevels()
        {
            SPWebApplication app = SPWebApplication.Create(SPWebService.ContentService, "Content", new Uri("http://localhost:18282/"), this.folder);
            // The site only needs to exist, so it is disposed at once.
            app.Sites.Add("/", "Team Site", "", 1033, "STS#0", "SHAREPOINT\\system", "System Account", "").Dispose();

            UpdateSiteCollectionSettingsJob.Create();
            SPTimerService.RunDueJobs(DateTime.Now.AddMinutes(1));

            using (SPSite site = new SPSite("http://localhost:18282/"))
            {
                // No ViewListItems here, because the job creates these levels on a site that had
                // none.
                Assert.Equal(CopyMovePermissions.Copy | CopyMovePermissions.Move, site.RootWeb.RoleDefinitions["CopyMove User"].BasePermissions);
                Assert.Equal(CopyMovePermissions.All, site.RootWeb.RoleDefinitions["CopyMove Power User"].BasePermissions);
            }
        }
    }
}

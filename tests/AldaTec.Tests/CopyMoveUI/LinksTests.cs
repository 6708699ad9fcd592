/*
 * Each test builds its own farm in a unique temp folder. It creates a web application at a fixed
 * URL, registers the site feature from the solution checkout and creates a root site with that
 * feature active. Dispose deletes the folder. The tests call the timer jobs' Execute directly and
 * then read the web application configuration, the farm settings and the userlinks list in the
 * data store site collection to see what each job left behind. The cleanup theory runs three job
 * types against one seeded pair of links.
 */
using System;
using System.IO;
using System.Linq;
using AldaTec.CopyMove;
using AldaTec.CopyMove.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace AldaTec.Tests.CopyMoveUI
{
    /// <summary>
    /// The user links list in the data store site collection that the create job provisions, as the
    /// copy dialog records its destination there.
    /// </summary>
    [Collection("SharePoint farm")]
    public class LinksTests : IDisposable
    {
        /// <summary>
        /// Every expected URL in the assertions is built from this base, including the data store
        /// under sites/sppcopymove.
        /// </summary>
        private const string Url = "http://localhost:18281/";

        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets its own
        /// folder and farm.
        /// </summary>
        private readonly string folder;

        public LinksTests()
        {
            // The "N" format gives 32 hex digits without dashes, so the folder name is unique.
            this.folder = Path.Combine(Path.GetTempPath(), "links-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.folder);
            SPFarm.Create(Path.Combine(this.folder, "farm.bin"));
            SPWebApplication app = SPWebApplication.Create(SPWebService.ContentService, "Content", new Uri(Url), this.folder);
            // The feature definition is read from the 002_AldaTecCopyMove folder of the solution,
            // found by searching upward from the test binaries.
            SPFarm.Local.FeatureDefinitions.Add(Path.Combine(LegacyPages.LegacyPageHost.FindSolutionFolder(AppDomain.CurrentDomain.BaseDirectory), "002_AldaTecCopyMove", "Features", "CopyMoveSite", "Feature.xml"), Guid.Empty, false);
            using (SPSite site = app.Sites.Add("/", "Team Site", "", 1033, "STS#0", Environment.UserDomainName + "\\" + Environment.UserName, Environment.UserName, ""))
            {
                // The site feature is activated with force set to true on the root site
                // collection.
                site.Features.Add(CopyMoveApplication.SiteFeatureId, true);
            }
        }

        public void Dispose()
        {
            // Only IOException is swallowed, so a locked file left in the folder does not fail the
            // test; other exceptions still propagate.
            try { Directory.Delete(this.folder, true); } catch (IOException) { }
        }

        [Fact]
        public void AfterTheCreateJobRanATargetLinkIsSavedInTheDataStoreLinksList()
        {
            new CopyMoveSiteCreateJob().Execute(Guid.Empty);

            // The create job records the links list URL on the web application configuration, not
            // in the farm settings.
            string linksListUrl = CopyMoveWebApplicationConfiguration.Load(SPWebApplication.Lookup(new Uri(Url))).LinksListUrl;
            Assert.Equal(Url + "sites/sppcopymove/Lists/userlinks", linksListUrl);
            CopyMoveSettings settings = CopyMoveSettings.Load(SPFarm.Local);
            // Copied into the farm settings because LinksListManager reads the links list URL from
            // the settings it is given.
            settings.LinksListUrl = linksListUrl;
            settings.Update();

            Guid target = Guid.NewGuid();
            using (SPSite site = new SPSite(Url))
            {
                // The manager is opened on the content root site, but it writes the link into the
                // data store list.
                new LinksListManager(site, CopyMoveSettings.Load(SPFarm.Local)).SaveTargetLink(new LinkList { ObjId = target, Url = Url + "Archive", Name = "Archive", Title = "Archive" });
            }

            using (SPSite store = new SPSite(linksListUrl))
            {
                Assert.Equal("/sites/sppcopymove", store.ServerRelativeUrl);
                SPList list = store.RootWeb.GetList("/sites/sppcopymove/Lists/userlinks");
                // The saved link is the list's first item, so it has id 1.
                Assert.Equal(target, new LinkList(list.GetItemById(1)).ObjId);
            }
        }

        [Fact]
        public void TheUserLinksCreateJobSkipsAWebApplicationWithoutAWildcardManagedPath()
        {
            // Removing the "sites" prefix takes away the wildcard managed path that the data store
            // would be created under.
            SPWebApplication.Lookup(new Uri(Url)).Prefixes.Delete("sites");

            new UserLinkListCreateJob().Execute(Guid.Empty);

            // With ?. the test also passes when no configuration was stored at all.
            Assert.Null(CopyMoveWebApplicationConfiguration.Load(SPWebApplication.Lookup(new Uri(Url)))?.LinksListUrl);
        }

        [Theory]
        [InlineData(typeof(LinksListCleanupJob))]
        [InlineData(typeof(UserLinkListCleanupJob))]
        [InlineData(typeof(CopyMoveSiteCleanupJob))]
        public void ALinksCleanupJobDeletesTheExpiredTargetLinkAndKeepsTheRecentOne(Type jobType)
        {
            new CopyMoveSiteCreateJob().Execute(Guid.Empty);
            CopyMoveSettings settings = CopyMoveSettings.Load(SPFarm.Local);
            settings.LinksListUrl = CopyMoveWebApplicationConfiguration.Load(SPWebApplication.Lookup(new Uri(Url))).LinksListUrl;
            settings.Update();
            Guid old = Guid.NewGuid(), recent = Guid.NewGuid();
            using (SPSite site = new SPSite(Url))
            {
                // The saves run in order, so "Old" gets id 1 and "Recent" gets id 2.
                new LinksListManager(site, settings).SaveTargetLink(new LinkList { ObjId = old, Url = Url + "Old", Name = "Old", Title = "Old" });
                new LinksListManager(site, settings).SaveTargetLink(new LinkList { ObjId = recent, Url = Url + "Recent", Name = "Recent", Title = "Recent" });
            }
            using (SPSite store = new SPSite(settings.LinksListUrl))
            {
                SPListItem item = store.RootWeb.GetList("/sites/sppcopymove/Lists/userlinks").GetItemById(1);
                // The item is backdated one day past the retention period; with a retention of 30
                // days, Modified becomes 31 days ago.
                item["Modified"] = DateTime.Now.AddDays(-settings.RecentDestinationLinksRetentionDays - 1);
                // SystemUpdate keeps the Modified value set here, and false adds no new version.
                item.SystemUpdate(false);
            }

            ((SPJobDefinition)Activator.CreateInstance(jobType)).Execute(Guid.Empty);

            using (SPSite store = new SPSite(settings.LinksListUrl))
            {
                SPList list = store.RootWeb.GetList("/sites/sppcopymove/Lists/userlinks");
                // Array equality checks both the count and the id, so only the recent link may
                // remain.
                Assert.Equal(new[] { recent }, list.Items.Cast<SPListItem>().Select(item => new LinkList(item).ObjId).ToArray());
            }
        }
    }
}

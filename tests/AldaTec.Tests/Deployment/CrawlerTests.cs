/*
 * Runs SPCrawler over a DeploymentFarm from a web application start address. Handlers on its
 * Before events record what it visits, and the tests compare those records with the counts in the
 * crawl result. The first test goes down to list items. The second crawls changes only, then runs
 * again from the first run's last change token after one change was made between the runs. Each
 * test instance gets a new farm, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using AldaTec.Platform.Crawler;
using Microsoft.SharePoint;
using Xunit;

namespace AldaTec.Tests.Deployment
{
    /// <summary>The crawler walking a web application down to its lists, folders and items.</summary>
    [Collection("SharePoint farm")]
    public class CrawlerTests : IDisposable
    {
        private readonly DeploymentFarm farm = new DeploymentFarm();

        public void Dispose()
        {
            this.farm.Dispose();
        }

        [Fact]
        public void CrawlOfAWebApplicationVisitsItsListsFoldersAndItems()
        {
            this.farm.CreateSourceLibrary();
            var lists = new List<string>();
            var folders = new List<string>();
            var items = new List<string>();
            // ListItem depth makes the crawl go below lists into folders and items.
            var crawler = new SPCrawler { CrawlDepth = SPCrawler.Scope.ListItem };
            crawler.AddStartAddress(SPCrawler.Scope.WebApplication, DeploymentFarm.Url + "/");
            crawler.BeforeList += (sender, e) => lists.Add(e.Context.List.Title);
            crawler.BeforeFolder += (sender, e) => folders.Add(((SPListItem)e.Context.Item).Url);
            crawler.BeforeItem += (sender, e) => items.Add(((SPListItem)e.Context.Item).Url);

            ISPCrawlerResult result = crawler.Run();

            Assert.Contains("Docs", lists);
            Assert.Contains("Documents", lists);
            // Only Reports raises BeforeFolder. The libraries' root folders do not show up here.
            Assert.Equal(new[] { "Docs/Reports" }, folders.ToArray());
            Assert.Equal(new[] { "Docs/Reports/a.txt", "Docs/Reports/b.txt" }, items.ToArray());
            // Two items: a.txt and b.txt in Docs. The Documents library holds none.
            Assert.Equal(2, result.ItemCount);
            // The result's list count must match the number of BeforeList events.
            Assert.Equal(lists.Count, result.ListCount);
        }

        [Fact]
        public void ChangeCrawlRaisesWebApplicationEventsOnceAndResumesAfterARunWithoutChanges()
        {
            this.farm.CreateSourceLibrary();
            int webApplications = 0;
            var sites = new List<string>();
            // Site depth stops the walk at site collections, and CrawlChanges mode crawls only
            // what changed.
            var crawler = new SPCrawler { CrawlDepth = SPCrawler.Scope.Site, Mode = SPCrawler.CrawlMode.CrawlChanges };
            crawler.AddStartAddress(SPCrawler.Scope.WebApplication, DeploymentFarm.Url + "/");
            crawler.BeforeWebApplication += (sender, e) => webApplications++;
            crawler.BeforeSiteCollection += (sender, e) => sites.Add(e.Context.Site.ServerRelativeUrl);

            ISPCrawlerResult first = crawler.Run();
            using (var site = new SPSite(DeploymentFarm.Url + "/sites/target"))
            using (SPWeb web = site.OpenWeb())
            {
                // Adding the Notes list and one item in /sites/target makes a change after the
                // first run's token.
                DeploymentFarm.CreateNotesList(web).AddItem().Update();
            }
            // Starts the second run after the point the first one reached.
            crawler.ChangeStartToken = first.LastChangeToken;
            ISPCrawlerResult second = crawler.Run();

            // One web application event per run.
            Assert.Equal(2, webApplications);
            // Across both runs the only site collection event is for /sites/target, where the
            // change was made between the runs.
            Assert.Equal(new[] { "/sites/target" }, sites.ToArray());
            Assert.Equal(1, second.WebApplicationCount);
        }
    }
}

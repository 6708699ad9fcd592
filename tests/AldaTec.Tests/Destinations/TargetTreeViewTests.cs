/*
 * Checks that the destination tree of the Copy page for the Documents library lists a sub web,
 * another document library and a folder of the source library, but leaves out a generic list. The
 * farm is seeded through the object model before the page is requested from the in-process host,
 * and each name is looked for between tag brackets.
 */
using System;
using AldaTec.Host;
using AldaTec.Tests.LegacyPages;
using Microsoft.SharePoint;
using Xunit;

namespace AldaTec.Tests.Destinations
{
    /// <summary>
    /// The destination tree (TargetHierarchyTreeView) on the target page of a copy (Copy.aspx).
    /// </summary>
    [Collection("SharePoint farm")]
    public class TargetTreeViewTests
    {
        [Fact]
        public void TheTreeShowsTheSubWebsAndTheLibrariesOfTheSourceKindButNoOtherList()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                Guid listId;
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    listId = site.RootWeb.Lists["Documents"].ID;
                    // Archive has the same document library template as the source, so the tree
                    // should show it; Tasks is a generic list and is the one the tree must leave
                    // out.
                    site.RootWeb.Lists.Add("Archive", "", SPListTemplateType.DocumentLibrary);
                    site.RootWeb.Lists.Add("Tasks", "", SPListTemplateType.GenericList);
                    // The returned web is disposed at once, because only its title Projects
                    // matters to the assertions.
                    site.RootWeb.Webs.Add("projects", "Projects", "", 1033, "STS#0", false, false).Dispose();
                    site.RootWeb.Lists["Documents"].RootFolder.SubFolders.Add("Reports");
                }

                ResponseData response = host.Get("/_layouts/brirerel/CopyMove/Copy.aspx?List=" + listId.ToString("B"));
                string html = LegacyPageHost.Text(response);

                // The page's HTML is the failure message, so a status other than 200 shows what
                // the server answered.
                Assert.True(response.Status == 200, html);
                Assert.Contains(">Projects<", html);
                Assert.Contains(">Archive<", html);
                Assert.DoesNotContain(">Tasks<", html);
                Assert.Contains(">Reports<", html);
            }
        }
    }
}

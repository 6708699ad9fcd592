using System;
using System.IO;
using System.Text;
using AldaTec.CopyMove;
using AldaTec.Tests.LegacyPages;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace AldaTec.Tests.Ribbon
{
    /// <summary>
    /// The view page of a library, as the host serves it with the site feature active: its ribbon
    /// carries the CopyMove buttons that RibbonTrimmer leaves by the settings.
    /// </summary>
    [Collection("SharePoint farm")]
    public class ListPageTests
    {
        private const string ViewPage = "/Shared Documents/Forms/AllItems.aspx";

        [Fact]
        public void TheListPageShowsTheCopyMoveButtonsButNotAnActionTheListSwitchedOff()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                // The feature definition must be in the farm before the site feature with this id
                // can be activated. It is read from the solution folder.
                SPFarm.Local.FeatureDefinitions.Add(Path.Combine(LegacyPageHost.FindSolutionFolder(AppDomain.CurrentDomain.BaseDirectory), "002_AldaTecCopyMove", "Features", "CopyMoveSite", "Feature.xml"), Guid.Empty, false);
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    site.Features.Add(CopyMoveApplication.SiteFeatureId, true);
                    SPList list = site.RootWeb.Lists["Documents"];
                    // One document gives the view a row, whose selection checkbox carries the item
                    // id 1.
                    list.RootFolder.Files.Add(list.RootFolder.Url + "/Report.txt", Encoding.UTF8.GetBytes("report"), true);

                    string html = LegacyPageHost.Text(host.Get(ViewPage));
                    Assert.Contains("id=\"Ribbon.Documents.CopyMove.CopyButton\"", html);
                    Assert.Contains("id=\"Ribbon.Documents.CopyMove.MoveButton\"", html);
                    Assert.Contains("class=\"s4-itm-cbx\" value=\"1\"", html);

                    // The list settings page stores this when Move is unticked.
                    CopyMoveListConfiguration configuration = CopyMoveListConfiguration.Create(list);
                    // Both the override flag and the reduced set of actions are stored; Move is
                    // the action left out.
                    configuration.OverrideEnabledActions = true;
                    configuration.EnabledActions = CopyMoveOperation.Copy | CopyMoveOperation.Export | CopyMoveOperation.Import;
                    configuration.Update();
                }

                // This is a fresh request made after the settings are saved and the site is
                // closed, so the page is built from the new list settings.
                string trimmed = LegacyPageHost.Text(host.Get(ViewPage));
                Assert.Contains("id=\"Ribbon.Documents.CopyMove.CopyButton\"", trimmed);
                Assert.DoesNotContain("id=\"Ribbon.Documents.CopyMove.MoveButton\"", trimmed);
            }
        }
    }
}

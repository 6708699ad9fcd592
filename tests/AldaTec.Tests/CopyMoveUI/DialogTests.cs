/*
 * Tests that drive the copy dialogs through an in-process page host. The first seeds a document
 * and an empty Archive library and stores an empty links list URL in the farm settings. It then
 * posts the items dialog's Next button, follows the redirect to the target dialog and posts two
 * destinations from that one rendered form: a missing library and Archive. The second test builds
 * a list whose default view leaves out Title and checks that the items dialog still renders and
 * pre-checks the requested item.
 */
using System;
using System.Collections.Generic;
using AldaTec.CopyMove;
using AldaTec.Host;
using AldaTec.Tests.LegacyPages;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace AldaTec.Tests.CopyMoveUI
{
    /// <summary>
    /// The copy dialogs served by the host's ASP.NET application: the item dialog hands the selection to
    /// the target dialog, which checks the destination and starts the transaction through the one
    /// transaction store; without a licence the processor refuses and the dialog shows why.
    /// </summary>
    [Collection("SharePoint farm")]
    public class DialogTests
    {
        [Fact]
        public void CopyGoesFromTheItemsToTheTargetDialogAndIsRefusedWithoutALicence()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                Guid listId;
                // The site is opened only to seed data and read the list id, and it is disposed
                // before any page request.
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    SPList documents = site.RootWeb.Lists["Documents"];
                    // Items=1 in the dialog URLs relies on this being the library's first item, so
                    // that it gets id 1.
                    documents.RootFolder.Files.Add("Report.txt", System.Text.Encoding.UTF8.GetBytes("report"), true);
                    // Archive starts empty, so the ItemCount of 0 at the end shows that nothing
                    // was copied.
                    site.RootWeb.Lists.Add("Archive", string.Empty, SPListTemplateType.DocumentLibrary);
                    listId = documents.ID;
                }

                CopyMoveSettings settings = CopyMoveSettings.Load(SPFarm.Local);
                settings.LinksListUrl = string.Empty;
                settings.Update();

                string items = "/_layouts/15/brirerel/CopyItemsDialog.aspx?List=" + listId + "&Items=1";
                string html = LegacyPageHost.Text(host.Get(items));
                Assert.Contains("Report.txt", html);
                // The postback is built from the page just rendered, with NextButton added as the
                // pressed button.
                ResponseData next = host.Post(items, LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "NextButton", "Next" } }));
                Assert.Equal(302, next.Status);
                // new Uri needs an absolute Location; PathAndQuery drops the scheme and host so
                // the next request can use a relative path.
                string target = new Uri(LegacyPageHost.Header(next, "Location")).PathAndQuery;
                Assert.StartsWith("/_layouts/15/brirerel/CopyTargetDialog.aspx?TID=", target);
                Assert.Contains("Items=1", target);

                // Both later posts reuse this one rendering, so the second post does not depend on
                // the page the first post returned.
                html = LegacyPageHost.Text(host.Get(target));
                string missing = LegacyPageHost.Text(host.Post(target, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "TargetTextBox", LegacyPageHost.Url + "NoSuchLibrary" }, { "CopyButton", "Copy" }
                })));
                Assert.Contains("The target folder was not found.", missing);

                string refused = LegacyPageHost.Text(host.Post(target, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "TargetTextBox", LegacyPageHost.Url + "Archive" }, { "CopyButton", "Copy" }
                })));
                // Archive exists, so this post gets past the target check and reaches the licence
                // refusal.
                Assert.Contains("The license is not valid.", refused);
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    Assert.Equal(0, site.RootWeb.Lists["Archive"].ItemCount);
                }
            }
        }

        [Fact]
        public void TheItemsDialogListsTheItemsOfAViewWithNoTitleColumn()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                Guid listId;
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    // Lists.Add returns the new list's Guid, which is used at once to index the
                    // collection.
                    SPList list = site.RootWeb.Lists[site.RootWeb.Lists.Add("Tasks", string.Empty, SPListTemplateType.GenericList)];
                    list.Fields.Add("Category", SPFieldType.Text, false);
                    SPView view = list.DefaultView;
                    // Only Category stays in the default view, so Title is missing from the view
                    // the dialog reads.
                    view.ViewFields.DeleteAll();
                    view.ViewFields.Add("Category");
                    view.Update();
                    SPListItem item = list.Items.Add();
                    // Title is set even though the view hides it; as the list's first item, this
                    // item gets id 1.
                    item["Title"] = "Buy milk";
                    item.Update();
                    listId = list.ID;
                }

                ResponseData response = host.Get("/_layouts/15/brirerel/CopyItemsDialog.aspx?List=" + listId + "&Items=1");

                // The page text is the assertion message, so a failed request shows the error
                // page's content.
                Assert.True(200 == response.Status, LegacyPageHost.Text(response));
                // The items checkbox with value 1 is rendered checked because the query asked for
                // Items=1.
                Assert.Contains("name=\"items\" checked=\"1\" value=\"1\"", LegacyPageHost.Text(response));
            }
        }
    }
}

/*
 * Drives the Copy and Move pages of the Documents library through the in-process host. The tests
 * cover the page header, the source URL field, the item rows and the destination site; a text
 * field added to the default view and shown for each item; and the Move page's link to Run.aspx
 * with the Move operation. They also cover the user-site cookie, which an add postback sets and a
 * RemoveSite postback clears, and which keeps a stored site when another is added. Postbacks are
 * built from the returned HTML with PostBackForm, so each post carries the page's own view state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldaTec.Host;
using Microsoft.SharePoint;
using Xunit;

namespace AldaTec.Tests.LegacyPages
{
    /// <summary>
    /// The legacy Copy and Move pages: the source list's items, the destination tree and the fields
    /// the Run page reads; a user site added through the page is kept in the user's cookie.
    /// </summary>
    [Collection("SharePoint farm")]
    public class CopyPageTests
    {
        [Fact]
        public void CopyPageShowsTheSourceListAndTheDestinations()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                Guid listId;
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    SPList list = site.RootWeb.Lists["Documents"];
                    listId = list.ID;
                    // The single file gives the item table a row to check; its three bytes are
                    // only content.
                    list.RootFolder.Files.Add("Report.txt", new byte[] { 1, 2, 3 });
                }

                ResponseData response = host.Get("/_layouts/brirerel/CopyMove/Copy.aspx?List=" + listId.ToString("B"));
                string html = LegacyPageHost.Text(response);

                Assert.True(response.Status == 200, html);
                Assert.Contains("Copy items from Documents", html);
                // SourceUrl is the library's URL, which is built from its folder Shared Documents
                // and not from its title Documents.
                Assert.Equal(LegacyPageHost.Url + "Shared Documents", LegacyPageHost.FieldValue(html, "SourceUrl"));
                Assert.Contains("<td>Report.txt</td>", html);
                Assert.Contains("Team Site", html);
                // No licence is set up here, so the test expects the licence error text on the
                // page itself.
                Assert.Contains("License error", html);
            }
        }
    

        [Fact]
        public void CopyPageShowsEachItemsValueOfATextFieldOfTheView()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    SPList list = site.RootWeb.Lists["Documents"];
                    // The field is added to the default view as well, because the page shows the
                    // view's fields. Each item gets its own value after its file is added.
                    list.Fields.Add("Category", SPFieldType.Text, false);
                    SPView view = list.DefaultView;
                    view.ViewFields.Add("Category");
                    view.Update();
                    foreach (string name in new[] { "a.txt", "b.txt" })
                    {
                        SPListItem item = list.RootFolder.Files.Add(name, new byte[] { 1 }).Item;
                        item["Category"] = "Category of " + name;
                        item.Update();
                    }
                }

                // DocumentsId opens its own SPSite after the one above has been disposed.
                string html = LegacyPageHost.Text(host.Get("/_layouts/brirerel/CopyMove/Copy.aspx?List=" + DocumentsId().ToString("B")));

                Assert.Contains("<td>Category of a.txt</td>", html);
                Assert.Contains("<td>Category of b.txt</td>", html);
            }
        }

        [Fact]
        public void MovePageOffersTheMoveOfTheSourceList()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                string html = LegacyPageHost.Text(host.Get("/_layouts/brirerel/CopyMove/Move.aspx?List=" + DocumentsId().ToString("B")));

                Assert.Contains("Move items from Documents", html);
                Assert.Contains("Run.aspx?Operation=Move", html);
            }
        }

        [Fact]
        public void AUserSiteAddedThroughThePageIsKeptInTheCookieUntilRemoved()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                string page = "/_layouts/brirerel/CopyMove/Copy.aspx?List=" + DocumentsId().ToString("B");
                string html = LegacyPageHost.Text(host.Get(page));
                Dictionary<string, string> form = LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "NewSiteUrl", "HTTP://LOCALHOST:18280/" } });
                // The add button's postback target is read from the page's __doPostBack call,
                // whose quotes may be HTML-encoded as &#39; or plain. Skip(1) passes over the
                // whole match, and First takes whichever of the two alternatives matched, such as
                // a name with its container prefix ending in addSiteButton.
                form["__EVENTTARGET"] = System.Text.RegularExpressions.Regex.Match(html, "__doPostBack\\(&#39;([^&]*addSiteButton)&#39;|__doPostBack\\('([^']*addSiteButton)'").Groups.Cast<System.Text.RegularExpressions.Group>().Skip(1).First(g => g.Success).Value;

                ResponseData added = host.Post(page, form);
                string cookie = LegacyPageHost.SetCookie(added, "BRIRERELCopyMove");

                Assert.StartsWith("BRIRERELCopyMove=http://localhost:18280", cookie);

                html = LegacyPageHost.Text(added);
                form = LegacyPageHost.PostBackForm(html, new Dictionary<string, string>());
                form["__EVENTTARGET"] = "__Page";
                // RemoveSite:0 is a page-level postback argument that removes the first stored
                // site, which here is the only one.
                form["__EVENTARGUMENT"] = "RemoveSite:0";
                // Only the name=value part of the Set-Cookie header is sent back, as a browser
                // would send it, without its attributes.
                ResponseData removed = host.Post(page, form, cookie.Split(';')[0]);

                // Once the last site is removed, the cookie is set to an empty value,
                // BRIRERELCopyMove=;.
                Assert.StartsWith("BRIRERELCopyMove=;", LegacyPageHost.SetCookie(removed, "BRIRERELCopyMove"));
            }
        }

        [Fact]
        public void ASiteWhoseUrlBeginsAStoredSiteUrlIsAddedToTheCookie()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                string page = "/_layouts/brirerel/CopyMove/Copy.aspx?List=" + DocumentsId().ToString("B");
                string html = LegacyPageHost.Text(host.Get(page));
                Dictionary<string, string> form = LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "NewSiteUrl", "HTTP://LOCALHOST:18280/" } });
                form["__EVENTTARGET"] = System.Text.RegularExpressions.Regex.Match(html, "__doPostBack\\(&#39;([^&]*addSiteButton)&#39;|__doPostBack\\('([^']*addSiteButton)'").Groups.Cast<System.Text.RegularExpressions.Group>().Skip(1).First(g => g.Success).Value;

                // The cookie already holds the projects web. The new root URL is a prefix of that
                // stored URL, yet it is still added after a | separator instead of being dropped
                // or replacing it.
                ResponseData added = host.Post(page, form, "BRIRERELCopyMove=http://localhost:18280/projects");

                Assert.StartsWith("BRIRERELCopyMove=http://localhost:18280/projects|http://localhost:18280;", LegacyPageHost.SetCookie(added, "BRIRERELCopyMove") ?? "");
            }
        }

        /// <summary>
        /// Opens and disposes its own SPSite to read the library's ID, which the pages take in
        /// their List query as a braced GUID (format B).
        /// </summary>
        private static Guid DocumentsId()
        {
            using (SPSite site = new SPSite(LegacyPageHost.Url))
            {
                return site.RootWeb.Lists["Documents"].ID;
            }
        }
    }
}

/*
 * Posts the farm settings page through the in-process host and reads the farm's GlobalSettings
 * back. A valid form redirects to the admin operations page and stores each value, and a later
 * request of the page shows those values again. A non-numeric item limit keeps the page at status
 * 200 with its message and leaves the stored limit at 200.
 */
using System.Collections.Generic;
using System.Linq;
using AldaTec.CopyMove.Configuration;
using AldaTec.Host;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace AldaTec.Tests.LegacyPages
{
    /// <summary>
    /// The legacy farm settings page (GlobalSettings.aspx): what is entered is stored in the farm's
    /// legacy settings object and shown again; a limit that is no number is refused.
    /// </summary>
    [Collection("SharePoint farm")]
    public class GlobalSettingsPageTests
    {
        private const string Page = "/_layouts/brirerel/CopyMove/GlobalSettings.aspx";

        [Fact]
        public void EnteredSettingsAreStoredInTheFarmAndShownAgain()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                string html = LegacyPageHost.Text(host.Get(Page));
                // The keys are control IDs. PostBackForm maps each one to its full name on the
                // page and adds the view state, so the post is handled as a postback of this page.
                ResponseData saved = host.Post(Page, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "siteCollectionUrls", "http://localhost:18280/\r\nhttp://localhost:18280/sites/{username}" },
                    { "compatibleLists", "101,700" },
                    { "maxTransactionItemCount", "50" },
                    { "maxTransactionSize", "20" },
                    { "tempFilesLocation", "/tmp/copymove" },
                    { "useRecycleBin", "on" },
                    { "okButton", "OK" }
                }));

                // A 302 to /_admin/operations.aspx marks success; the refused form in the other
                // test answers 200 instead.
                Assert.Equal(302, saved.Status);
                Assert.Equal("/_admin/operations.aspx", LegacyPageHost.Header(saved, "Location"));
                GlobalSettings settings = GlobalSettings.Load(SPFarm.Local);
                // The two lines of the text box become two site URLs, kept in order, with the
                // {username} placeholder stored as typed.
                Assert.Equal(new[] { "http://localhost:18280/", "http://localhost:18280/sites/{username}" }, settings.SiteUrls.Select(url => url.Value).ToArray());
                Assert.Equal(50, settings.MaxTransactionItemCount);
                Assert.Equal(20, settings.MaxTransactionSize);
                Assert.True(settings.UseRecycleBin);
                // No allowUserSites value was posted, so the setting reads false.
                Assert.False(settings.AllowUserSites);

                string shown = LegacyPageHost.Text(host.Get(Page));
                // The compatible list templates come back in the same comma-separated form in
                // which they were entered.
                Assert.Contains("101,700", shown);
                Assert.Contains("value=\"/tmp/copymove\"", shown);
            }
        }

        [Fact]
        public void ALimitThatIsNoNumberIsRefusedWithItsMessage()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                string html = LegacyPageHost.Text(host.Get(Page));
                ResponseData refused = host.Post(Page, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "maxTransactionItemCount", "many" },
                    { "maxTransactionSize", "20" },
                    { "okButton", "OK" }
                }));

                Assert.Equal(200, refused.Status);
                Assert.Contains("The most items in one operation must be a whole number.", LegacyPageHost.Text(refused));
                // The limit is still 200, which shows that the refused form stored nothing.
                Assert.Equal(200, GlobalSettings.Load(SPFarm.Local).MaxTransactionItemCount);
            }
        }
    }
}

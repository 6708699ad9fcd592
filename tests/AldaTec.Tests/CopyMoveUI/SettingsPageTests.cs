/*
 * Tests that drive the site, list and farm settings pages through the page host using postbacks
 * built from each rendered form. A successful save answers 302; the test then loads the stored
 * settings through the product's own loaders and requests the page again to see the values shown.
 * A refused value answers 200 with its message and leaves the stored state untouched. The farm
 * page lives under _admin, so those tests first copy the solution's ADMIN files into the host's
 * web folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AldaTec.CopyMove;
using AldaTec.Host;
using AldaTec.Tests.LegacyPages;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace AldaTec.Tests.CopyMoveUI
{
    /// <summary>
    /// The settings pages of the site collection, the list and the farm, served by the host's ASP.NET
    /// application: what is entered is stored where the product keeps it and shown again; a value the
    /// page checks is refused with its own message.
    /// </summary>
    [Collection("SharePoint farm")]
    public class SettingsPageTests
    {
        private const string SitePage = "/_layouts/15/brirerel/SiteSettings.aspx";
        private const string ListPage = "/_layouts/15/brirerel/ListSettings.aspx";
        /// <summary>
        /// This page is served only after AdminPages has copied the ADMIN folder into the host.
        /// </summary>
        private const string FarmPage = "/_admin/brirerel/FarmSettings.aspx";

        [Fact]
        public void SiteSettingsAreStoredInTheSiteCollectionAndShownAgain()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                string html = LegacyPageHost.Text(host.Get(SitePage));
                // Ticking the override box posts back and makes the fields editable.
                html = LegacyPageHost.Text(host.Post(SitePage, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "OverrideCheckBox", "on" }, { "__EVENTTARGET", "OverrideCheckBox" }
                })));
                // This post is built from the page returned by the override postback, whose fields
                // are editable. MoveActionCheckBox is not posted, so Move ends up unchecked.
                ResponseData saved = host.Post(SitePage, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "OverrideCheckBox", "on" },
                    { "CopyActionCheckBox", "on" },
                    { "ExportActionCheckBox", "on" },
                    { "SiteUrls", "http://localhost:18280/sites/archive" },
                    { "CompatibleLists", "101,700" },
                    { "CopyPropertiesOption", "Hidden" },
                    { "CopyVersionsOption", "Checked" },
                    { "CopyPermissionsOption", "Unchecked" },
                    { "MovePropertiesOption", "Checked" },
                    { "MoveVersionsOption", "Checked" },
                    { "MovePermissionsOption", "Unchecked" },
                    { "CustomJSUrl", "~site/SiteAssets/copymove.js" },
                    { "OkButton", "OK" }
                }));

                // 302 means the page saved and redirected; a refused value answers 200 instead.
                Assert.Equal(302, saved.Status);
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    CopyMoveSettings settings = CopyMoveSettings.Load(site);
                    Assert.True(settings.CopyActionEnabled);
                    Assert.False(settings.MoveActionEnabled);
                    Assert.Equal(CopyMoveOptionState.Hidden, settings.CopyPropertiesOptionState);
                    Assert.Equal("~site/SiteAssets/copymove.js", settings.CustomJSUrl);
                }

                // A fresh GET reads the stored settings back, so the check does not rely on the
                // posted form.
                string shown = LegacyPageHost.Text(host.Get(SitePage));
                Assert.Contains("http://localhost:18280/sites/archive", shown);
                Assert.Contains("value=\"~site/SiteAssets/copymove.js\"", shown);
            }
        }

        [Fact]
        public void ACustomScriptUrlThatIsNoUrlIsRefusedWithItsMessage()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                string html = LegacyPageHost.Text(host.Get(SitePage));
                html = LegacyPageHost.Text(host.Post(SitePage, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "OverrideCheckBox", "on" }, { "__EVENTTARGET", "OverrideCheckBox" }
                })));
                ResponseData refused = host.Post(SitePage, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "OverrideCheckBox", "on" },
                    { "CustomJSUrl", "copymove.js" },
                    { "OkButton", "OK" }
                }));

                // A status of 200 means the page rendered again with its validation message and no
                // redirect.
                Assert.Equal(200, refused.Status);
                Assert.Contains("The custom script URL must start with ~, / or http(s)://.", LegacyPageHost.Text(refused));
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    // The absence of CopyMoveSettings.xml in the root web is taken as proof that
                    // nothing was saved.
                    Assert.False(site.RootWeb.GetFile("CopyMoveSettings.xml").Exists);
                }
            }
        }

        [Fact]
        public void ListSettingsAreStoredOnTheListAndShownAgain()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                Guid listId;
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    listId = site.RootWeb.Lists["Documents"].ID;
                }

                // The page finds its list from the List query value.
                string page = ListPage + "?List=" + listId;
                string html = LegacyPageHost.Text(host.Get(page));
                html = LegacyPageHost.Text(host.Post(page, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "EnabledActionsOverrideCheckBox", "on" }, { "__EVENTTARGET", "EnabledActionsOverrideCheckBox" }
                })));
                // Only Move is ticked among the actions, so the stored enabled actions should be
                // Move alone.
                ResponseData saved = host.Post(page, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "EnabledActionsOverrideCheckBox", "on" },
                    { "MoveActionCheckBox", "on" },
                    { "HideDestinationCheckBox", "on" },
                    { "OkButton", "OK" }
                }));

                Assert.Equal(302, saved.Status);
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    CopyMoveListConfiguration configuration = CopyMoveListConfiguration.Load(site.RootWeb.Lists[listId]);
                    // .Value throws when the nullable is unset, so this also checks that the
                    // override was actually stored.
                    Assert.True(configuration.OverrideEnabledActions.Value);
                    Assert.Equal(CopyMoveOperation.Move, configuration.EnabledActions);
                    Assert.True(configuration.HideDestination.Value);
                }

                string shown = LegacyPageHost.Text(host.Get(page));
                // The pattern allows a prefix on the control name and other attributes before
                // checked, as rendered ASP.NET controls may carry both.
                Assert.Matches("name=\"[^\"]*MoveActionCheckBox\"[^>]*checked=\"checked\"", shown);
                Assert.DoesNotMatch("name=\"[^\"]*CopyActionCheckBox\"[^>]*checked=\"checked\"", shown);
            }
        }

        [Fact]
        public void FarmSettingsAreStoredInTheFarmShownAgainAndReset()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                AdminPages(host);
                string html = LegacyPageHost.Text(host.Get(FarmPage));
                // All farm fields are posted, with 120 as the users' item limit and OK as the
                // button.
                ResponseData saved = host.Post(FarmPage, LegacyPageHost.PostBackForm(html, FarmForm("120", "OkButton", "OK")));

                Assert.Equal(302, saved.Status);
                Assert.Equal(120, CopyMoveSettings.Load(SPFarm.Local).MaxTransactionItemCount);
                html = LegacyPageHost.Text(host.Get(FarmPage));
                Assert.Contains("value=\"120\"", html);

                // Reset posts only the button on top of the rendered form, and its response is not
                // checked.
                host.Post(FarmPage, LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "ResetButton", "Reset to defaults" } }));
                // 250 is the value the farm holds after the reset, and also the value the next
                // test expects before any save.
                Assert.Equal(250, CopyMoveSettings.Load(SPFarm.Local).MaxTransactionItemCount);
            }
        }

        [Fact]
        public void AFarmLimitThatIsNoNumberIsRefusedWithItsMessage()
        {
            using (LegacyPageHost host = new LegacyPageHost())
            {
                AdminPages(host);
                string html = LegacyPageHost.Text(host.Get(FarmPage));
                ResponseData refused = host.Post(FarmPage, LegacyPageHost.PostBackForm(html, FarmForm("many", "OkButton", "OK")));

                Assert.Equal(200, refused.Status);
                Assert.Contains("Maximum items per transaction (users): enter a whole number.", LegacyPageHost.Text(refused));
                // The value stays 250, so a refused form writes none of its fields.
                Assert.Equal(250, CopyMoveSettings.Load(SPFarm.Local).MaxTransactionItemCount);
            }
        }

        /// <summary>
        /// A complete farm form with fixed values; maxItems fills the users' item limit, and the
        /// last pair names the pressed button.
        /// </summary>
        private static Dictionary<string, string> FarmForm(string maxItems, string button, string text)
        {
            return new Dictionary<string, string>
            {
                { "CopyActionCheckBox", "on" },
                { "MaxTransactionItemCount", maxItems },
                { "MaxTransactionSize", "250" },
                { "MaxAdminTransactionItemCount", "2000" },
                { "MaxAdminTransactionSize", "2000" },
                { "TempFilesLocation", Path.GetTempPath() },
                { "CopyPropertiesOption", "Checked" },
                { "CopyVersionsOption", "Checked" },
                { "CopyPermissionsOption", "Unchecked" },
                { "MovePropertiesOption", "Checked" },
                { "MoveVersionsOption", "Checked" },
                { "MovePermissionsOption", "Unchecked" },
                { button, text }
            };
        }

        /// <summary>Central Administration's pages (the solution's ADMIN folder) under _admin.</summary>
        private static void AdminPages(LegacyPageHost host)
        {
            string solution = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(solution, "AldaTec.sln")))
            {
                // Climbs one folder at a time from the test binaries until the folder holding
                // AldaTec.sln is found; TrimEnd makes GetDirectoryName step to the parent, not
                // strip only a trailing separator.
                solution = Path.GetDirectoryName(solution.TrimEnd(Path.DirectorySeparatorChar));
            }

            string admin = Path.Combine(solution, "002_AldaTecCopyMove", "ADMIN");
            foreach (string file in Directory.GetFiles(admin, "*", SearchOption.AllDirectories))
            {
                // Substring drops the ADMIN folder and its separator: a file at
                // ADMIN\brirerel\FarmSettings.aspx goes to web\_admin\brirerel\FarmSettings.aspx,
                // matching FarmPage.
                string target = Path.Combine(host.Folder, "web", "_admin", file.Substring(admin.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // Overwrite is true, so copying into a folder that already holds the files does
                // not throw.
                File.Copy(file, target, true);
            }
        }
    }
}

using System;
using System.Collections.Generic;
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
                    list.RootFolder.Files.Add("Report.txt", new byte[] { 1, 2, 3 });
                }

                ResponseData response = host.Get("/_layouts/brirerel/CopyMove/Copy.aspx?List=" + listId.ToString("B"));
                string html = LegacyPageHost.Text(response);

                Assert.True(response.Status == 200, html);
                Assert.Contains("Copy items from Documents", html);
                Assert.Equal(LegacyPageHost.Url + "Shared Documents", LegacyPageHost.FieldValue(html, "SourceUrl"));
                Assert.Contains("Team Site", html);
                Assert.Contains("License error", html);
            }
        }
    }
}

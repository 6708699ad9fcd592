using System;
using System.Text;
using AldaTec.Host;
using AldaTec.Tests.LegacyPages;
using Microsoft.SharePoint;
using Xunit;

namespace AldaTec.Tests.Platform
{
    /// <summary>
    /// The platform's web part page of the content web application, served by the host's ASP.NET
    /// application: HtmlViewer shows a page of the site, ListViewer the rows its query chooses.
    /// </summary>
    [Collection("SharePoint farm")]
    public class WebPartPageTests : IDisposable
    {
        private readonly LegacyPageHost host = new LegacyPageHost();

        public void Dispose()
        {
            this.host.Dispose();
        }

        [Fact]
        public void WebPartsShowTheSitePageAndTheListRowsTheQueryChooses()
        {
            using (SPSite site = new SPSite(LegacyPageHost.Url))
            {
                SPFolder documents = site.RootWeb.GetFolder("Shared Documents");
                documents.Files.Add("Welcome.html", Encoding.Default.GetBytes("<html><body><h2>Welcome to the team</h2></body></html>"));
                documents.Files.Add("alpha.txt", Encoding.UTF8.GetBytes("a"));
                documents.Files.Add("beta.txt", Encoding.UTF8.GetBytes("b"));
            }

            ResponseData response = this.host.Get("/_layouts/15/brirerel/Platform/WebParts.aspx?name=beta.txt");
            string html = LegacyPageHost.Text(response);

            Assert.True(200 == response.Status, html);
            Assert.Contains("<h2>Welcome to the team</h2>", html);
            Assert.Contains("beta.txt", html);
            Assert.DoesNotContain("alpha.txt", html);
        }
    }
}

/*
 * Tests the CopyMoveController service by sending requests through an in-process ServiceHost. One
 * Site fixture is shared by every test in the class, so changes a test makes to the farm stay for
 * the tests after it. The fixture registers a data store site collection in the farm settings,
 * puts DOCICON.XML into the hive, adds a Tasks list and a projects sub-web with a Plans library,
 * and starts the host last. Get and Post assert status 200 and return the response text. Post also
 * sends a form digest header. Links reads the user links list directly, to check what the service
 * stored there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Text;
using AldaTec.CopyMove;
using AldaTec.Host;
using AldaTec.Tests.CopyMove;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Xunit;

namespace AldaTec.Tests.Destinations
{
    /// <summary>
    /// The destination tree controller (CopyMoveController.svc) served by the host under _vti_bin,
    /// on a team site with a sub-web and libraries, and a "CopyMove Data Store" site collection
    /// holding the user links list.
    /// </summary>
    [Collection("SharePoint farm")]
    public class DestinationTests : IClassFixture<DestinationTests.Site>
    {
        /// <summary>
        /// Service path prefix. Each method name and its query string are appended to it.
        /// </summary>
        private const string Service = "/_vti_bin/brirerel/CopyMoveController.svc/";

        private readonly ServiceHost host;

        private readonly Guid documents;

        /// <summary>
        /// xUnit passes in the fixture instance shared by the class.
        /// </summary>
        public DestinationTests(Site site)
        {
            this.host = site.Host;
            this.documents = site.Documents;
        }

        /// <summary>
        /// The site of the tests, served by one host for all of them (Mono's runtime does not bear
        /// many ASP.NET domains with WCF services in one process).
        /// </summary>
        public sealed class Site : IDisposable
        {
            private readonly ProcessorFarm farm = new ProcessorFarm();

            public Site()
            {
                // Takes the content service's first web application to hold the data store site
                // collection.
                SPWebApplication app = SPWebService.ContentService.WebApplications[0];
                app.Sites.Add("/sites/copymove", "CopyMove", "CopyMove Data Store", 1033, "STS#0", ProcessorFarm.User, "System Account", "");
                CopyMoveSettings settings = CopyMoveSettings.Load(SPFarm.Local);
                // Links() reads the list back at this same server-relative URL.
                settings.LinksListUrl = ProcessorFarm.Root + "/sites/copymove/Lists/userlinks";
                settings.AllowUserSites = true;
                // Update persists the changed settings to the farm.
                settings.Update();

                // SharePoint's file type icons, in the farm's hive as the host installs them.
                string icons = SPUtility.GetVersionedGenericSetupPath(@"TEMPLATE\XML", 15);
                Directory.CreateDirectory(icons);
                // Copied from the web folder in the test output.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web", "TEMPLATE", "XML", "DOCICON.XML"), Path.Combine(icons, "DOCICON.XML"));

                using (SPSite site = new SPSite(ProcessorFarm.Root + "/"))
                {
                    // The Documents library id is sent as the List parameter of the tree and
                    // user-site requests.
                    this.Documents = site.RootWeb.Lists["Documents"].ID;
                    // Tasks is a generic list, not a library, so the tree test can check that it
                    // is left out.
                    site.RootWeb.Lists.Add("Tasks", "", SPListTemplateType.GenericList);
                    SPWeb projects = site.RootWeb.Webs.Add("projects", "Projects", "", 1033, "STS#0", false, false);
                    projects.Lists.Add("Plans", "", SPListTemplateType.DocumentLibrary);
                    // The SPWeb returned by Webs.Add is disposed here, because the using block
                    // only covers the site.
                    projects.Dispose();
                }

                // The host starts after all content and settings are in place.
                this.Host = new ServiceHost(this.farm);
            }

            internal ServiceHost Host { get; private set; }

            internal Guid Documents { get; private set; }

            public void Dispose()
            {
                this.farm.Dispose();
            }
        }

        private string Get(string path)
        {
            ResponseData response = this.host.Send("GET", Service + path, null, null);
            string text = ServiceHost.Text(response);
            // On failure the message shows the status together with the response body.
            Assert.True(response.Status == 200, response.Status + ": " + text);
            return text;
        }

        private string Post(string path, string json)
        {
            // The digest travels in the X-RequestDigest header.
            ResponseData response = this.host.Send("POST", Service + path, "application/json", Encoding.UTF8.GetBytes(json), new[] { "X-RequestDigest", Digest() });
            string text = ServiceHost.Text(response);
            Assert.True(response.Status == 200, response.Status + ": " + text);
            return text;
        }

        /// <summary>A form digest as SharePoint hands it to its pages.</summary>
        private static string Digest()
        {
            // Builds "0x", a new GUID as 32 uppercase hex digits, a comma and the UTC time. The
            // invariant culture keeps month names the same whatever the thread culture. Only the
            // shape matches a real digest, because each call makes a new value.
            return "0x" + Guid.NewGuid().ToString("N").ToUpperInvariant() + "," + DateTime.UtcNow.ToString("dd MMM yyyy HH:mm:ss -0000", CultureInfo.InvariantCulture);
        }

        private string[] Links()
        {
            using (SPSite store = new SPSite(ProcessorFarm.Root + "/sites/copymove"))
            {
                SPList list = store.RootWeb.GetList("/sites/copymove/Lists/userlinks");
                // Each URL field value is read as a string of the form "url, description", as the
                // AddUserSite test expects.
                return list.Items.Cast<SPListItem>().Select(i => (string)i["URL"]).ToArray();
            }
        }

        [Fact]
        public void TheTreeOfTheCurrentWebShowsItsSubWebsAndTheLibrariesTheUserMayCopyTo()
        {
            string root = this.Get("GetTreeNode/root?sort=NameAsc&List=" + this.documents);
            Assert.Contains("\"text\":\"Projects\"", root);
            // Tasks is not a library and must not be offered.
            Assert.DoesNotContain("Tasks", root);

            // The value parameter carries the escaped absolute URL of the sub-web whose node is
            // expanded.
            string projects = this.Get("GetTreeNode/projects?sort=NameAsc&List=" + this.documents + "&value=" + Uri.EscapeDataString(ProcessorFarm.Root + "/projects"));
            Assert.Contains("\"text\":\"Plans\"", projects);
        }

        [Fact]
        public void SearchFindsALibraryByItsTitle()
        {
            string found = this.Get("SearchDestinations?query=Plans&sort=TitleAsc");
            Assert.Contains(ProcessorFarm.Root + "/projects/Plans", found);
        }

        [Fact]
        public void ALibraryHiddenAsADestinationIsOfferedNeitherByTheTreeNorByTheSearch()
        {
            using (SPSite site = new SPSite(ProcessorFarm.Root + "/"))
            {
                SPList archive = site.RootWeb.Lists[site.RootWeb.Lists.Add("Archive", "", SPListTemplateType.DocumentLibrary)];
                // Before it is hidden, Archive is offered by both the tree and the search.
                Assert.Contains("\"text\":\"Archive\"", this.Get("GetTreeNode/root?List=" + this.documents));
                Assert.Contains(ProcessorFarm.Root + "/Archive", this.Get("SearchDestinations?query=Archive"));

                // Saves a list configuration with HideDestination set for Archive.
                CopyMoveListConfiguration configuration = CopyMoveListConfiguration.Create(archive);
                configuration.HideDestination = true;
                configuration.Update();
            }

            Assert.DoesNotContain("Archive", this.Get("GetTreeNode/root?List=" + this.documents));
            Assert.DoesNotContain("Archive", this.Get("SearchDestinations?query=Archive"));
        }

        [Fact]
        public void AUserSiteIsStoredInTheDataStoreShownInTheTreeAndRemovedAgain()
        {
            // The JSON response carries the id of the stored link.
            string added = this.Post("AddUserSite", "{\"url\":\"" + ProcessorFarm.Root + "/projects\"}");
            Assert.Equal(new[] { ProcessorFarm.Root + "/projects, Projects" }, this.Links());
            string sites = this.Get("GetTreeNode/UserSites?List=" + this.documents);
            Assert.Contains("\"text\":\"Projects\"", sites);

            // That id names the link in the RemoveUserLink path.
            string id = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(added)["id"].ToString();
            this.Post("RemoveUserLink/" + id, "{}");
            Assert.Empty(this.Links());
            Assert.DoesNotContain("Projects", this.Get("GetTreeNode/UserSites?List=" + this.documents));
        }

        [Fact]
        public void AUserSiteWithoutAFormDigestIsRefusedAndNotStored()
        {
            // No header is passed, so the request carries no form digest.
            ResponseData response = this.host.Send("POST", Service + "AddUserSite", "application/json", Encoding.UTF8.GetBytes("{\"url\":\"" + ProcessorFarm.Root + "/projects\"}"));
            // Any status other than 200 counts as refused.
            Assert.NotEqual(200, response.Status);
            Assert.DoesNotContain("Projects", this.Get("GetTreeNode/UserSites?List=" + this.documents));
        }

        [Fact]
        public void TheLabelsAreTheTextsOfTheTreeView()
        {
            Dictionary<string, object> labels = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(this.Get("GetLabels"));
            // The service returns exactly twelve label texts.
            Assert.Equal(12, labels.Count);
            Assert.False(string.IsNullOrEmpty((string)labels["TreeView_AddSite_Label"]));
        }
    }
}

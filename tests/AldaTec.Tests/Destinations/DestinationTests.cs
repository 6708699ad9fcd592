using System;
using System.Text;
using AldaTec.CopyMove;
using AldaTec.Host;
using AldaTec.Tests.CopyMove;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace AldaTec.Tests.Destinations
{
    /// <summary>
    /// The destination tree controller (CopyMoveController.svc) served by the host under _vti_bin,
    /// on a team site with a sub-web and libraries, and a "CopyMove Data Store" site collection
    /// holding the user links list.
    /// </summary>
    [Collection("SharePoint farm")]
    public class DestinationTests : IDisposable
    {
        private const string Service = "/_vti_bin/brirerel/CopyMoveController.svc/";

        private readonly ProcessorFarm farm = new ProcessorFarm();

        private ServiceHost host;

        private readonly Guid documents;

        public DestinationTests()
        {
            SPWebApplication app = SPWebService.ContentService.WebApplications[0];
            app.Sites.Add("/sites/copymove", "CopyMove", "CopyMove Data Store", 1033, "STS#0", ProcessorFarm.User, "System Account", "");
            CopyMoveSettings settings = CopyMoveSettings.Load(SPFarm.Local);
            settings.LinksListUrl = ProcessorFarm.Root + "/sites/copymove/Lists/userlinks";
            settings.AllowUserSites = true;
            settings.Update();

            using (SPSite site = new SPSite(ProcessorFarm.Root + "/"))
            {
                this.documents = site.RootWeb.Lists["Documents"].ID;
                site.RootWeb.Lists.Add("Tasks", "", SPListTemplateType.GenericList);
                SPWeb projects = site.RootWeb.Webs.Add("projects", "Projects", "", 1033, "STS#0", false, false);
                projects.Lists.Add("Plans", "", SPListTemplateType.DocumentLibrary);
                projects.Dispose();
            }

        }

        public void Dispose()
        {
            this.farm.Dispose();
        }

        private string Get(string path)
        {
            this.host = this.host ?? new ServiceHost(this.farm);
            ResponseData response = this.host.Send("GET", Service + path, null, null);
            string text = ServiceHost.Text(response);
            Assert.True(response.Status == 200, response.Status + ": " + text);
            return text;
        }

        private string Post(string path, string json, bool digest = true)
        {
            this.host = this.host ?? new ServiceHost(this.farm);
            ResponseData response = this.host.Send("POST", Service + path, "application/json", Encoding.UTF8.GetBytes(json));
            string text = ServiceHost.Text(response);
            Assert.True(response.Status == 200, response.Status + ": " + text);
            return text;
        }

        [Fact]
        public void TheTreeOfTheCurrentWebShowsItsSubWebsAndTheLibrariesTheUserMayCopyTo()
        {
            string root = this.Get("GetTreeNode/root?sort=NameAsc&List=" + this.documents);
            Console.WriteLine(root);
            Assert.Contains("Projects", root);
        }
    }
}

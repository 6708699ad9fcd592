// Stand-in for SharePoint Server 2013: setting up a farm (what the SharePoint Products Configuration Wizard does).
namespace AldaTec.Host
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Opens the farm from its file, creating it on first start: Central Administration and one
    /// content web application on localhost, each with a root site collection (a team site with a
    /// document library).
    /// </summary>
    internal static class HostFarm
    {
        /// <summary>The account that sets up the farm and owns its site collections: the host's process account.</summary>
        public static readonly string FarmAccount = Environment.UserDomainName + "\\" + Environment.UserName;

        public static SPFarm OpenOrCreate(HostSettings settings)
        {
            SPFarm farm = SPFarm.Local;
            if (farm != null)
            {
                Console.WriteLine("Farm: {0}", settings.FarmFile);
                return farm;
            }

            Console.WriteLine("Creating the farm in {0}", settings.FarmFile);
            SPFarm.Create(settings.FarmFile);
            CreateWebApplication(settings, SPWebService.AdministrationService, "SharePoint Central Administration v4", settings.AdminPort, "Central Administration");
            CreateWebApplication(settings, SPWebService.ContentService, "SharePoint - " + settings.ContentPort, settings.ContentPort, "Team Site");
            return SPFarm.Local;
        }

        /// <summary>Every web application of the farm: Central Administration's and the content ones.</summary>
        public static IEnumerable<SPWebApplication> WebApplications()
        {
            foreach (SPWebApplication application in SPWebService.AdministrationService.WebApplications)
            {
                yield return application;
            }

            foreach (SPWebApplication application in SPWebService.ContentService.WebApplications)
            {
                yield return application;
            }
        }

        /// <summary>Every job definition of the farm: under its services and its web applications.</summary>
        public static IEnumerable<SPJobDefinition> JobDefinitions()
        {
            foreach (SPService service in SPFarm.Local.Services)
            {
                foreach (SPJobDefinition job in service.JobDefinitions)
                {
                    yield return job;
                }
            }

            foreach (SPWebApplication application in WebApplications())
            {
                foreach (SPJobDefinition job in application.JobDefinitions)
                {
                    yield return job;
                }
            }
        }

        private static void CreateWebApplication(HostSettings settings, SPWebService service, string name, int port, string title)
        {
            string folder = settings.SiteFolder(port);
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web", "web.config"), Path.Combine(folder, "web.config"), true);

            SPWebApplication application = SPWebApplication.Create(service, name, new Uri("http://localhost:" + port + "/"), folder);
            using (SPSite site = application.Sites.Add("/", title, string.Empty, 1033, "STS#0", FarmAccount, Environment.UserName, string.Empty))
            {
                Console.WriteLine("  {0}: {1}", name, site.Url);
            }
        }
    }
}

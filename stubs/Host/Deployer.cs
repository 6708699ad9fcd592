// Stand-in for SharePoint Server 2013: solution deployment (copying the solution's files into the hive and the web applications, installing and activating its features).
namespace AldaTec.Host
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Xml.Linq;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Deploys the solution as SharePoint does: its Layouts, ADMIN, ISAPI, Features and TEMPLATE folders go into
    /// the hive, its assemblies into each web application's bin, and each feature is installed
    /// (FeatureInstalled) and activated at its scope (FeatureActivated); retracting deactivates and
    /// uninstalls them again.
    /// </summary>
    internal static class Deployer
    {
        /// <summary>The solution's projects, in the order their features are activated (the platform first).</summary>
        private static readonly string[] Projects = { "003_AldaTec", "002_AldaTecCopyMove", "005_AldaTecCopyMoveWorkflow" };

        /// <summary>A solution folder and where SharePoint puts it in the hive.</summary>
        private static readonly string[][] HiveFolders =
        {
            new[] { "Layouts", "TEMPLATE/LAYOUTS" },
            new[] { "ADMIN", "TEMPLATE/ADMIN" },
            new[] { "ISAPI", "ISAPI" },
            new[] { "Features", "TEMPLATE/FEATURES" },
            new[] { "TEMPLATE", "TEMPLATE" },
        };

        /// <summary>Deploys the solution; gives the Feature.xml files whose feature failed to install or activate.</summary>
        public static IList<string> Deploy(HostSettings settings)
        {
            List<string> failed = new List<string>();
            CopyFiles(settings);
            foreach (string manifest in FeatureManifests(settings))
            {
                try
                {
                    Guid id = FeatureId(manifest);
                    SPFarm farm = SPFarm.Local;
                    SPFeatureDefinition definition = farm.FeatureDefinitions[id];
                    if (definition == null)
                    {
                        definition = farm.FeatureDefinitions.Add(manifest, Guid.Empty, false);
                        Console.WriteLine("Installed feature {0} ({1})", definition.DisplayName, definition.Scope);
                    }

                    SPFeatureCollection features = Features(definition.Scope);
                    if (features != null && features[id] == null)
                    {
                        features.Add(id);
                        Console.WriteLine("Activated feature {0}", definition.DisplayName);
                    }
                }
                catch (Exception ex)
                {
                    // As in SharePoint, a feature that fails leaves the others deployed.
                    Console.Error.WriteLine("Feature {0} failed: {1}", manifest, ex.Message);
                    failed.Add(manifest);
                }
            }

            return failed;
        }

        public static void Retract(HostSettings settings)
        {
            foreach (string manifest in FeatureManifests(settings).Reverse())
            {
                Guid id = FeatureId(manifest);
                SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions[id];
                if (definition == null)
                {
                    continue;
                }

                SPFeatureCollection features = Features(definition.Scope);
                if (features != null && features[id] != null)
                {
                    features.Remove(id);
                    Console.WriteLine("Deactivated feature {0}", definition.DisplayName);
                }

                SPFarm.Local.FeatureDefinitions.Remove(id, false);
                Console.WriteLine("Uninstalled feature {0}", definition.DisplayName);
            }
        }

        /// <summary>The Feature.xml files of the solution as deployed in the hive.</summary>
        private static IEnumerable<string> FeatureManifests(HostSettings settings)
        {
            string hiveFeatures = Path.Combine(settings.HiveFolder, "TEMPLATE", "FEATURES");
            foreach (string project in Projects)
            {
                string features = Path.Combine(settings.SolutionFolder, project, "Features");
                if (!Directory.Exists(features))
                {
                    continue;
                }

                foreach (string folder in Directory.GetDirectories(features).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string manifest = Path.Combine(hiveFeatures, Path.GetFileName(folder), "Feature.xml");
                    if (File.Exists(manifest))
                    {
                        yield return manifest;
                    }
                }
            }
        }

        private static Guid FeatureId(string manifest)
        {
            return new Guid((string)XDocument.Load(manifest).Root.Attribute("Id"));
        }

        /// <summary>Where a feature of the scope is activated; farm features on the farm (the content web service's Features).</summary>
        private static SPFeatureCollection Features(SPFeatureScope scope)
        {
            switch (scope)
            {
                case SPFeatureScope.Farm:
                    return SPWebService.ContentService.Features;
                case SPFeatureScope.WebApplication:
                    return SPWebService.ContentService.WebApplications.First().Features;
                case SPFeatureScope.Site:
                    // Site collection features on the content web application's root site collection.
                    return new SPSite(SPWebService.ContentService.WebApplications.First().GetResponseUri(SPUrlZone.Default).ToString()).Features;
                default:
                    return null;
            }
        }

        private static void CopyFiles(HostSettings settings)
        {
            string hive = settings.HiveFolder;
            // SharePoint's own pages, installed once into the 15 hive and the 14 hive of the older compatibility level.
            string sharePointLayouts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web", "LAYOUTS");
            CopyFolder(sharePointLayouts, Path.Combine(hive, "TEMPLATE", "LAYOUTS"), false);
            CopyFolder(sharePointLayouts, Path.Combine(Path.GetDirectoryName(hive), "14", "TEMPLATE", "LAYOUTS"), false);
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web", "ADMIN"), Path.Combine(hive, "TEMPLATE", "ADMIN"), false);
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web", "TEMPLATE", "XML"), Path.Combine(hive, "TEMPLATE", "XML"), false);
            foreach (string project in Projects)
            {
                foreach (string[] folder in HiveFolders)
                {
                    CopyFolder(Path.Combine(settings.SolutionFolder, project, folder[0]), Path.Combine(hive, folder[1]), true);
                }
            }

            foreach (SPWebApplication application in HostFarm.WebApplications())
            {
                string site = application.IisSettings[SPUrlZone.Default].Path.FullName;
                string bin = Path.Combine(site, "bin");
                Directory.CreateDirectory(bin);
                foreach (string assembly in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".pdb")))
                {
                    File.Copy(assembly, Path.Combine(bin, Path.GetFileName(assembly)), true);
                }

                Link(Path.Combine(hive, "TEMPLATE", "LAYOUTS"), Path.Combine(site, "_layouts", "15"));
                // The SharePoint 2010-style address: each folder of LAYOUTS at _layouts/ too.
                foreach (string folder in Directory.GetDirectories(Path.Combine(hive, "TEMPLATE", "LAYOUTS")))
                {
                    Link(folder, Path.Combine(site, "_layouts", Path.GetFileName(folder)));
                }

                Link(Path.Combine(hive, "ISAPI"), Path.Combine(site, "_vti_bin"));
                if (application.WebService.Name == SPWebService.AdministrationService.Name)
                {
                    Link(Path.Combine(hive, "TEMPLATE", "ADMIN"), Path.Combine(site, "_admin"));
                }
            }
        }

        /// <summary>Copies the folder with its subfolders (a file already there is kept unless overwrite).</summary>
        internal static void CopyFolder(string source, string target, bool overwrite)
        {
            if (!Directory.Exists(source))
            {
                return;
            }

            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                string copy = Path.Combine(target, Path.GetFileName(file));
                if (overwrite || !File.Exists(copy))
                {
                    File.Copy(file, copy, true);
                }
            }

            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)), overwrite);
            }
        }

        /// <summary>Maps a virtual folder of the IIS site to a hive folder (a symbolic link).</summary>
        private static void Link(string target, string link)
        {
            Directory.CreateDirectory(target);
            if (Directory.Exists(link))
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(link));
            if (symlink(target, link) != 0)
            {
                throw new IOException("Cannot link " + link + " to " + target + " (errno " + Marshal.GetLastWin32Error() + ")");
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string linkpath);
    }
}

// Stand-in for SharePoint Server 2013: where the host keeps the farm, the hive and the IIS sites, and which ports it serves.
namespace AldaTec.Host
{
    using System;
    using System.IO;
    using Microsoft.SharePoint.Utilities;

    /// <summary>
    /// The host's settings: the farm file (SPFARM_FILE, the one setting the SharePoint stand-in reads;
    /// default farm/farm.dat under the working folder), the ports of Central Administration and of the
    /// content web application (SP_ADMIN_PORT / SP_CONTENT_PORT or --admin-port / --port; 8081 and 8080).
    /// The hive and the web applications' folders lie beside the farm file (hive/15, VirtualDirectories).
    /// </summary>
    internal class HostSettings
    {
        public string FarmFile;
        public int AdminPort = 8081;
        public int ContentPort = 8080;

        public string DataFolder
        {
            get { return Path.GetDirectoryName(this.FarmFile); }
        }

        /// <summary>SharePoint's hive (15\): TEMPLATE\LAYOUTS, TEMPLATE\ADMIN, TEMPLATE\FEATURES, ISAPI (where the stand-in keeps it).</summary>
        public string HiveFolder
        {
            get { return SPUtility.GetVersionedGenericSetupPath(string.Empty, 15).TrimEnd(Path.DirectorySeparatorChar); }
        }

        /// <summary>The folder of a web application's IIS site (web.config, bin\).</summary>
        public string SiteFolder(int port)
        {
            return Path.Combine(this.DataFolder, "VirtualDirectories", port.ToString());
        }

        /// <summary>The solution's root folder (the one holding AldaTec.sln), found upward from the host's folder.</summary>
        public string SolutionFolder
        {
            get
            {
                for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "AldaTec.sln")))
                    {
                        return dir.FullName;
                    }
                }

                throw new DirectoryNotFoundException("AldaTec.sln not found above " + AppDomain.CurrentDomain.BaseDirectory);
            }
        }

        public static HostSettings Read(string[] args)
        {
            HostSettings settings = new HostSettings();
            settings.FarmFile = Environment.GetEnvironmentVariable("SPFARM_FILE");
            if (string.IsNullOrEmpty(settings.FarmFile))
            {
                settings.FarmFile = Path.Combine(Environment.CurrentDirectory, "farm", "farm.dat");
            }

            settings.FarmFile = Path.GetFullPath(settings.FarmFile);
            // Every AppDomain of this process (the web applications') finds the farm through it.
            Environment.SetEnvironmentVariable("SPFARM_FILE", settings.FarmFile);

            settings.AdminPort = Port(args, "--admin-port", "SP_ADMIN_PORT", settings.AdminPort);
            settings.ContentPort = Port(args, "--port", "SP_CONTENT_PORT", settings.ContentPort);
            return settings;
        }

        private static int Port(string[] args, string option, string variable, int defaultPort)
        {
            int index = Array.IndexOf(args, option);
            string value = index >= 0 && index + 1 < args.Length ? args[index + 1] : Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? defaultPort : int.Parse(value);
        }
    }
}

// Stand-in for SharePoint Server 2013: the host program (farm, solution deployment, IIS, timer service).
namespace AldaTec.Host
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Commands: start (default: open or create the farm, deploy the solution, serve the web
    /// applications, run the timer service), deploy, retract, run-job NAME.
    /// </summary>
    internal static class Program
    {
        private static readonly TimeSpan TimerInterval = TimeSpan.FromSeconds(15);

        private static int Main(string[] args)
        {
            string command = args.Length > 0 && !args[0].StartsWith("--") ? args[0] : "start";
            HostSettings settings = HostSettings.Read(args);
            try
            {
                HostFarm.OpenOrCreate(settings);
                switch (command)
                {
                    case "start":
                        Deployer.Deploy(settings);
                        Start();
                        return 0;
                    case "deploy":
                        return Deployer.Deploy(settings).Count == 0 ? 0 : 1;
                    case "retract":
                        Deployer.Retract(settings);
                        return 0;
                    case "run-job":
                        return RunJob(args.Length > 1 ? args[1] : null);
                    default:
                        Console.Error.WriteLine("Commands: start | deploy | retract | run-job NAME");
                        return 2;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                return 1;
            }
        }

        private static void Start()
        {
            // Mono's inotify file watcher does not follow a watched folder that is a symbolic link (_layouts/15, linked to
            // the hive's LAYOUTS), so System.Web missed a change of a page there; its polling watcher follows it, and a
            // changed page is compiled again, as in IIS.
            Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "enabled");
            List<WebServer> servers = new List<WebServer>();
            foreach (SPWebApplication application in HostFarm.WebApplications())
            {
                Uri url = application.GetResponseUri(SPUrlZone.Default);
                WebServer server = new WebServer(url.Port, application.IisSettings[SPUrlZone.Default].Path.FullName);
                server.Start();
                servers.Add(server);
                Console.WriteLine("Serving {0} at {1}", application.Name, url);
            }

            Console.WriteLine("Central Administration: {0}_admin/brirerel/About.aspx", SPWebService.AdministrationService.WebApplications.First().GetResponseUri(SPUrlZone.Default));
            Console.WriteLine("Timer service runs due jobs every {0} s. Ctrl+C stops.", TimerInterval.TotalSeconds);
            while (true)
            {
                RunDueJobs();
                Thread.Sleep(TimerInterval);
            }
        }

        /// <summary>Runs the job definitions that are due, as SharePoint's timer service does.</summary>
        private static void RunDueJobs()
        {
            try
            {
                foreach (SPJobDefinition job in SPTimerService.RunDueJobs(DateTime.Now))
                {
                    Console.WriteLine("{0:T} Timer job ran: {1}", DateTime.Now, job.Name);
                }
            }
            catch (AggregateException ex)
            {
                foreach (Exception error in ex.InnerExceptions)
                {
                    Console.Error.WriteLine("{0:T} Timer job failed: {1}", DateTime.Now, error);
                }
            }
        }

        /// <summary>Runs the named job now by calling its Execute, as the timer service's "Run Now" does.</summary>
        private static int RunJob(string name)
        {
            SPJobDefinition job = HostFarm.JobDefinitions().FirstOrDefault(j => string.Equals(j.Name, name, StringComparison.OrdinalIgnoreCase));
            if (job == null)
            {
                Console.Error.WriteLine("No job definition named '{0}'. Jobs: {1}", name, string.Join(", ", HostFarm.JobDefinitions().Select(j => j.Name)));
                return 1;
            }

            job.Execute(Guid.Empty);
            Console.WriteLine("Ran {0}", job.Name);
            return 0;
        }
    }
}

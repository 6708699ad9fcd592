using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Hosting;
using AldaTec.Host;

namespace AldaTec.Tests.CopyMove
{
    /// <summary>
    /// The content web application of a <see cref="ProcessorFarm"/> served in process by the host's
    /// ASP.NET application, with the solution's layouts under _layouts/15 and its ISAPI folder under
    /// _vti_bin, as SharePoint serves them; requests go straight to it.
    /// </summary>
    internal sealed class ServiceHost
    {
        /// <summary>
        /// The one ASP.NET application of the test process: Mono's runtime crashes once a second
        /// application domain hosts WCF services, so the tests share it. It serves the farm of the
        /// running test (the farm file the stand-in reads is the one the test created).
        /// </summary>
        private static AppHost shared;

        private readonly AppHost host;

        internal ServiceHost(ProcessorFarm farm)
        {
            this.host = shared ?? (shared = CreateHost());
        }

        private static AppHost CreateHost()
        {
            string site = Path.Combine(Path.GetTempPath(), "aldatec-services-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(site);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                try { Directory.Delete(site, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            };
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string solution = LegacyPages.LegacyPageHost.FindSolutionFolder(baseDirectory);

            string bin = Path.Combine(site, "bin");
            Directory.CreateDirectory(bin);
            foreach (string file in Directory.GetFiles(baseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe")))
            {
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
            }

            File.Copy(Path.Combine(solution, "stubs", "Host", "web", "web.config"), Path.Combine(site, "web.config"), true);
            Deployer.CopyFolder(Path.Combine(solution, "stubs", "Host", "web", "LAYOUTS"), Path.Combine(site, "_layouts", "15"), true);
            Deployer.CopyFolder(Path.Combine(solution, "002_AldaTecCopyMove", "Layouts"), Path.Combine(site, "_layouts", "15"), true);
            Deployer.CopyFolder(Path.Combine(solution, "002_AldaTecCopyMove", "ISAPI"), Path.Combine(site, "_vti_bin"), true);

            return (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), "/", site);
        }

        /// <param name="header">A header of the request as name and value, or null.</param>
        internal ResponseData Send(string method, string pathAndQuery, string contentType, byte[] body, string[] header = null)
        {
            RequestData request = LegacyPages.LegacyPageHost.CreateRequest(method, new Uri(new Uri(ProcessorFarm.Root + "/"), pathAndQuery), contentType, body);
            if (header != null)
            {
                request.Headers.Add(new KeyValuePair<string, string>(header[0], header[1]));
            }

            return this.host.Process(request);
        }

        internal static string Text(ResponseData response)
        {
            return Encoding.UTF8.GetString(response.Body);
        }
    }
}

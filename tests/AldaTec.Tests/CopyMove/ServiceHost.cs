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
            string solution = baseDirectory;
            while (!File.Exists(Path.Combine(solution, "AldaTec.sln")))
            {
                solution = Path.GetDirectoryName(solution);
            }

            string bin = Path.Combine(site, "bin");
            Directory.CreateDirectory(bin);
            foreach (string file in Directory.GetFiles(baseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe")))
            {
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
            }

            File.Copy(Path.Combine(solution, "stubs", "Host", "web", "web.config"), Path.Combine(site, "web.config"), true);
            CopyFolder(Path.Combine(solution, "stubs", "Host", "web", "LAYOUTS"), Path.Combine(site, "_layouts", "15"));
            CopyFolder(Path.Combine(solution, "002_AldaTecCopyMove", "Layouts"), Path.Combine(site, "_layouts", "15"));
            CopyFolder(Path.Combine(solution, "002_AldaTecCopyMove", "ISAPI"), Path.Combine(site, "_vti_bin"));

            return (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), "/", site);
        }

        /// <param name="header">A header of the request as name and value, or null.</param>
        internal ResponseData Send(string method, string pathAndQuery, string contentType, byte[] body, string[] header = null)
        {
            Uri uri = new Uri(new Uri(ProcessorFarm.Root + "/"), pathAndQuery);
            RequestData request = new RequestData
            {
                Method = method,
                Path = Uri.UnescapeDataString(uri.AbsolutePath),
                Query = uri.Query.TrimStart('?'),
                RawUrl = uri.PathAndQuery,
                Protocol = "HTTP/1.1",
                RemoteAddress = "127.0.0.1",
                RemotePort = 50000,
                LocalAddress = "127.0.0.1",
                LocalPort = uri.Port,
                HostName = uri.Host
            };
            request.Headers.Add(new KeyValuePair<string, string>("Host", uri.Authority));
            if (header != null)
            {
                request.Headers.Add(new KeyValuePair<string, string>(header[0], header[1]));
            }
            if (body != null)
            {
                request.Headers.Add(new KeyValuePair<string, string>("Content-Type", contentType));
                request.Headers.Add(new KeyValuePair<string, string>("Content-Length", body.Length.ToString()));
                request.Body = body;
            }

            return this.host.Process(request);
        }

        internal static string Text(ResponseData response)
        {
            return Encoding.UTF8.GetString(response.Body);
        }

        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
            foreach (string directory in Directory.GetDirectories(source))
            {
                CopyFolder(directory, Path.Combine(target, Path.GetFileName(directory)));
            }
        }
    }
}

using System;
using System.IO;
using Microsoft.SharePoint.Administration;

namespace AldaTec.Tests.Platform
{
    /// <summary>
    /// A farm of the SharePoint stand-in in a temp folder of its own: a content web application on a free
    /// port with a team site at its root.
    /// </summary>
    internal sealed class PlatformFarm : IDisposable
    {
        internal PlatformFarm()
        {
            this.Folder = Path.Combine(Path.GetTempPath(), "platform-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Folder);
            this.Farm = SPFarm.Create(Path.Combine(this.Folder, "farm.bin"));
            this.Url = "http://localhost:" + FreePort() + "/";
            SPWebApplication app = SPWebApplication.Create(SPWebService.ContentService, "Content", new Uri(this.Url), Path.Combine(this.Folder, "web"));
            app.Sites.Add("/", "Team Site", "", 1033, "STS#0", "SHAREPOINT\\system", "System Account", "");
        }

        internal string Folder { get; private set; }

        internal SPFarm Farm { get; private set; }

        internal string Url { get; private set; }

        public void Dispose()
        {
            try
            {
                Directory.Delete(this.Folder, true);
            }
            catch (IOException)
            {
            }
        }

        private static int FreePort()
        {
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}

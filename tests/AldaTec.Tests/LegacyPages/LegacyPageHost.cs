using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using AldaTec.Host;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace AldaTec.Tests.LegacyPages
{
    /// <summary>
    /// A farm in a temp folder (a content web application with a team site) whose IIS site is served
    /// in process by the host's ASP.NET application (its AppHost, web.config and master page), with
    /// the solution's layouts pages under _layouts/15 and _layouts; requests go straight to it.
    /// </summary>
    internal sealed class LegacyPageHost : IDisposable
    {
        internal const string Url = "http://localhost:18280/";

        private readonly string folder;
        private readonly AppHost host;

        internal LegacyPageHost()
            : this(typeof(AppHost))
        {
        }

        /// <summary>
        /// The ASP.NET application is made of the given type: the host's AppHost or a test's own
        /// kind of it.
        /// </summary>
        internal LegacyPageHost(Type hostType)
        {
            this.folder = Path.Combine(Path.GetTempPath(), "legacy-" + Guid.NewGuid().ToString("N"));
            string site = Path.Combine(this.folder, "web");
            Directory.CreateDirectory(site);
            SPFarm.Create(Path.Combine(this.folder, "farm.bin"));
            SPWebApplication app = SPWebApplication.Create(SPWebService.ContentService, "Content", new Uri(Url), site);
            app.Sites.Add("/", "Team Site", "", 1033, "STS#0", Environment.UserDomainName + "\\" + Environment.UserName, Environment.UserName, "");

            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string solution = FindSolutionFolder(baseDirectory);
            string bin = Path.Combine(site, "bin");
            Directory.CreateDirectory(bin);
            foreach (string file in Directory.GetFiles(baseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe")))
            {
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
            }
            File.Copy(Path.Combine(solution, "stubs", "Host", "web", "web.config"), Path.Combine(site, "web.config"), true);
            string layouts = Path.Combine(site, "_layouts", "15");
            Deployer.CopyFolder(Path.Combine(solution, "stubs", "Host", "web", "LAYOUTS"), layouts, true);
            Deployer.CopyFolder(Path.Combine(solution, "002_AldaTecCopyMove", "Layouts"), layouts, true);
            Deployer.CopyFolder(Path.Combine(solution, "003_AldaTec", "Layouts"), layouts, true);
            Deployer.CopyFolder(Path.Combine(solution, "002_AldaTecCopyMove", "Layouts", "brirerel"), Path.Combine(site, "_layouts", "brirerel"), true);

            this.host = (AppHost)ApplicationHost.CreateApplicationHost(hostType, "/", site);
        }

        /// <summary>
        /// The web application's ASP.NET application, in its own AppDomain.
        /// </summary>
        internal AppHost Application
        {
            get { return this.host; }
        }

        internal string Folder
        {
            get { return this.folder; }
        }

        /// <summary>A page as the browser asks for it, naming the page it comes from when <paramref name="referer"/> is given.</summary>
        internal ResponseData Get(string pathAndQuery, string referer = null)
        {
            return this.Send("GET", pathAndQuery, null, null, referer);
        }

        internal ResponseData Post(string pathAndQuery, IDictionary<string, string> form, string cookie = null, string referer = null)
        {
            string body = string.Join("&", form.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value)));
            return this.Send("POST", pathAndQuery, Encoding.UTF8.GetBytes(body), cookie, referer);
        }

        internal static string Text(ResponseData response)
        {
            return Encoding.UTF8.GetString(response.Body);
        }

        internal static string Header(ResponseData response, string name)
        {
            return response.Headers.Where(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).FirstOrDefault();
        }

        /// <summary>
        /// The Set-Cookie header of the response that sets the named cookie.
        /// </summary>
        internal static string SetCookie(ResponseData response, string name)
        {
            return response.Headers.Where(h => string.Equals(h.Key, "Set-Cookie", StringComparison.OrdinalIgnoreCase) && h.Value.StartsWith(name + "=")).Select(h => h.Value).FirstOrDefault();
        }

        /// <summary>
        /// The value of a hidden or text input of the page, as a browser would post it back.
        /// </summary>
        internal static string FieldValue(string html, string name)
        {
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(html,
                "<input[^>]*name=\"" + System.Text.RegularExpressions.Regex.Escape(name) + "\"[^>]*value=\"([^\"]*)\"");
            return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value) : null;
        }

        /// <summary>
        /// The form a browser posts back from the page: its hidden fields (view state, event
        /// validation) and the given values under the full names of the page's controls.
        /// </summary>
        internal static Dictionary<string, string> PostBackForm(string html, IDictionary<string, string> values)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (System.Text.RegularExpressions.Match hidden in System.Text.RegularExpressions.Regex.Matches(html,
                "<input[^>]*type=\"hidden\"[^>]*name=\"(__[A-Z]+)\"[^>]*value=\"([^\"]*)\""))
            {
                form[hidden.Groups[1].Value] = HttpUtility.HtmlDecode(hidden.Groups[2].Value);
            }
            foreach (KeyValuePair<string, string> value in values)
            {
                System.Text.RegularExpressions.Match name = System.Text.RegularExpressions.Regex.Match(html,
                    "name=\"([^\"]*\\$" + value.Key + ")\"");
                form[name.Success ? name.Groups[1].Value : value.Key] = value.Value;
            }
            return form;
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(this.folder, true);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private ResponseData Send(string method, string pathAndQuery, byte[] body, string cookie, string referer)
        {
            RequestData request = CreateRequest(method, new Uri(new Uri(Url), pathAndQuery), "application/x-www-form-urlencoded", body);
            if (cookie != null)
            {
                request.Headers.Add(new KeyValuePair<string, string>("Cookie", cookie));
            }
            if (referer != null)
            {
                request.Headers.Add(new KeyValuePair<string, string>("Referer", referer));
            }
            return this.host.Process(request);
        }

        /// <summary>A request for the host's ASP.NET application: method, URL, Host header and body.</summary>
        internal static RequestData CreateRequest(string method, Uri uri, string contentType, byte[] body)
        {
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
            if (body != null)
            {
                request.Headers.Add(new KeyValuePair<string, string>("Content-Type", contentType));
                request.Headers.Add(new KeyValuePair<string, string>("Content-Length", body.Length.ToString()));
                request.Body = body;
            }
            return request;
        }

        internal static string FindSolutionFolder(string start)
        {
            DirectoryInfo directory = new DirectoryInfo(start);
            while (directory != null && !File.Exists(Path.Combine(directory.FullName, "AldaTec.sln")))
            {
                directory = directory.Parent;
            }
            if (directory == null)
            {
                throw new DirectoryNotFoundException("No AldaTec.sln above " + start);
            }
            return directory.FullName;
        }
    }
}

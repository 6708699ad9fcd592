// Stand-in for SharePoint Server 2013: SPRequestModule, the HTTP module that sets up each request of a web application.
namespace AldaTec.Host
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;
    using System.Threading;
    using System.Web;
    using Microsoft.SharePoint;

    /// <summary>
    /// Authenticates each request as the farm account that set up the farm (the host's process
    /// account, as Windows authentication would on the server itself), so that SPContext (made from
    /// the request URL by the stand-in) opens the site as that user; serves a site's URL by its
    /// welcome page, a list's view URL by the view page, and a file of a library as SharePoint
    /// does: GET reads it, PUT stores it.
    /// </summary>
    public class SPRequestModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += OnAuthenticateRequest;
            application.PostAuthenticateRequest += OnPostAuthenticateRequest;
        }

        public void Dispose()
        {
        }

        private static void OnAuthenticateRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            IPrincipal user = new GenericPrincipal(new GenericIdentity(HostFarm.FarmAccount, "NTLM"), new string[0]);
            context.User = user;
            Thread.CurrentPrincipal = user;
        }

        /// <summary>
        /// A list's view URL (e.g. /Shared Documents/Forms/AllItems.aspx), which SharePoint serves
        /// from the site definition, is served by the view page; SPContext, made before, keeps the
        /// view URL and its list.
        /// </summary>
        private static void OnPostAuthenticateRequest(object sender, EventArgs e)
        {
            HttpApplication application = (HttpApplication)sender;
            HttpContext context = application.Context;
            string path = context.Request.Path;
            if (File.Exists(context.Request.PhysicalPath) || path.StartsWith("/_", StringComparison.Ordinal))
            {
                return;
            }

            SPContext current = SPContext.Current;
            if (current != null && (context.Request.HttpMethod == "PUT" || context.Request.HttpMethod == "GET") && ServeFile(context, current.Web, path))
            {
                application.CompleteRequest();
                return;
            }

            // The site's URL and its welcome page are served by the welcome page.
            string web = current == null ? null : current.Web.ServerRelativeUrl.TrimEnd('/') + "/";
            if (web != null && (string.Equals(path.TrimEnd('/') + "/", web, StringComparison.OrdinalIgnoreCase) || string.Equals(path, web + "default.aspx", StringComparison.OrdinalIgnoreCase)))
            {
                context.RewritePath("/_layouts/15/default.aspx", string.Empty, context.Request.QueryString.ToString());
                return;
            }

            if (!path.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (current != null && current.List != null && current.List.Views.Cast<SPView>().Any(v => string.Equals(v.ServerRelativeUrl, path, StringComparison.OrdinalIgnoreCase)))
            {
                context.RewritePath("/_layouts/15/viewpage.aspx", string.Empty, context.Request.QueryString.ToString());
            }
        }

        /// <summary>
        /// GET of a file's URL answers its content; PUT to a URL in an existing folder stores the
        /// body as that file (a new version of an existing one). False when the URL is no such place.
        /// </summary>
        private static bool ServeFile(HttpContext context, SPWeb web, string path)
        {
            if (context.Request.HttpMethod == "PUT")
            {
                SPFolder folder = web.GetFolder(path.Substring(0, path.LastIndexOf('/')));
                if (!folder.Exists)
                {
                    return false;
                }

                byte[] content = new BinaryReader(context.Request.InputStream).ReadBytes(context.Request.ContentLength);
                folder.Files.Add(path.Substring(path.LastIndexOf('/') + 1), content, true);
                context.Response.StatusCode = 201;
                return true;
            }

            SPFile file = web.GetFile(path);
            if (!file.Exists)
            {
                return false;
            }

            context.Response.ContentType = "application/octet-stream";
            context.Response.BinaryWrite(file.OpenBinary());
            return true;
        }
    }
}

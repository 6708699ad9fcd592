// Stand-in for SharePoint Server 2013: SPRequestModule, the HTTP module that sets up each request of a web application.
namespace AldaTec.Host
{
    using System;
    using System.Security.Principal;
    using System.Threading;
    using System.Web;

    /// <summary>
    /// Authenticates each request as the farm account that set up the farm (the host's process
    /// account, as Windows authentication would on the server itself), so that SPContext (made from
    /// the request URL by the stand-in) opens the site as that user.
    /// </summary>
    public class SPRequestModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += OnAuthenticateRequest;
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
    }
}

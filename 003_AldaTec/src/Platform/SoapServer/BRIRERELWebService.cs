/*
 * Gives SOAP web services a SharePoint site and web for requests that have no current one. The
 * constructor opens them from the request URL and keeps them in the per-request item bag, and
 * Dispose later releases only the objects this class opened.
 */
namespace AldaTec.Platform.SoapServer
{
    using Microsoft.SharePoint;
    using System.Web.Services;

    public abstract class BRIRERELWebService : WebService
    {
        protected BRIRERELWebService()
        {
            // Context is null outside an HTTP request, and in that case nothing is opened, so
            // Dispose finds nothing to release.
            if (Context != null)
            {
                if (SPContext.Current == null || SPContext.Current.Web == null)
                {
                    this.CreateSPContext();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && Context != null)
            {
                SPWeb web = Context.Items["CustomWeb"] as SPWeb;
                if (web != null)
                {
                    web.Dispose();
                }

                SPSite site = Context.Items["CustomSite"] as SPSite;
                if (site != null)
                {
                    site.Dispose();
                }
            }
        }

        private void CreateSPContext()
        {
            // Objects already stored under the HttpHandler keys are reused and left alone. Only
            // newly opened ones are also recorded under the Custom keys, and that is what marks
            // them for disposal.
            SPSite site = Context.Items["HttpHandlerSPSite"] as SPSite;
            if (site == null)
            {
                site = new SPSite(Context.Request.Url.ToString());
                Context.Items["HttpHandlerSPSite"] = site;
                Context.Items["CustomSite"] = site;
            }

            SPWeb web = Context.Items["HttpHandlerSPWeb"] as SPWeb;
            if (web == null)
            {
                web = site.OpenWeb();
                Context.Items["HttpHandlerSPWeb"] = web;
                Context.Items["CustomWeb"] = web;
            }
        }
    }
}

// Stand-in for SharePoint Server 2013: the service context (service applications) of a site collection.
using System.Web;

namespace Microsoft.SharePoint
{
    /// <summary>The service applications a site collection reaches; the ambient one is kept in the request.</summary>
    public sealed class SPServiceContext
    {
        private const string ItemKey = "Microsoft.SharePoint.SPServiceContext";
        [System.ThreadStatic]
        private static SPServiceContext threadContext;
        private readonly SPSite site;

        private SPServiceContext(SPSite site)
        {
            this.site = site;
        }

        public SPSite Site
        {
            get { return this.site; }
        }

        /// <summary>The context entered by an SPServiceContextScope, else the one of the current request's site collection, else null.</summary>
        public static SPServiceContext Current
        {
            get
            {
                if (threadContext != null)
                {
                    return threadContext;
                }

                SPContext context = HttpContext.Current != null ? SPContext.Current : null;
                return context != null && context.Site != null ? new SPServiceContext(context.Site) : null;
            }

            internal set
            {
                threadContext = value;
            }
        }

        public static SPServiceContext GetContext(SPSite site)
        {
            return new SPServiceContext(site);
        }
    }
}

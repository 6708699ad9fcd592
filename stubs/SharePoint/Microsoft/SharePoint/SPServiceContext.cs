// Stand-in for SharePoint Server 2013: the service context (the service applications a site collection is connected to).
namespace Microsoft.SharePoint
{
    using System;

    public sealed class SPServiceContext
    {
        [ThreadStatic]
        private static SPServiceContext current;

        private SPServiceContext(SPSite site)
        {
            this.Site = site;
        }

        /// <summary>The context entered with SPServiceContextScope on this thread, else null.</summary>
        public static SPServiceContext Current
        {
            get { return current; }
            internal set { current = value; }
        }

        internal SPSite Site { get; private set; }

        public static SPServiceContext GetContext(SPSite site)
        {
            return new SPServiceContext(site);
        }
    }
}

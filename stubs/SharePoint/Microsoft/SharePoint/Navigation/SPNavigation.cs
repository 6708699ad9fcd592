// Stand-in for SharePoint Server 2013: the navigation of a web.
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Navigation
{
    /// <summary>The navigation of a web: the top navigation bar and the quick launch.</summary>
    public sealed class SPNavigation
    {
        private readonly SPWeb web;

        internal SPNavigation(SPWeb web)
        {
            this.web = web;
        }

        internal NavigationData Data
        {
            get
            {
                if (this.web.Data.Navigation == null)
                {
                    FarmStore.Write(farm => this.web.Data.Navigation = new NavigationData());
                }

                return this.web.Data.Navigation;
            }
        }

        public SPWeb Web
        {
            get { return this.web; }
        }

        /// <summary>Whether the web shows the top navigation bar of its parent (always false for a root web).</summary>
        public bool UseShared
        {
            get { return !this.web.IsRootWeb && this.Data.UseShared; }
            set { FarmStore.Write(farm => this.Data.UseShared = value); }
        }

        public SPNavigationNodeCollection TopNavigationBar
        {
            get { return new SPNavigationNodeCollection(this, null, true); }
        }

        public SPNavigationNodeCollection QuickLaunch
        {
            get { return new SPNavigationNodeCollection(this, null, false); }
        }
    }
}

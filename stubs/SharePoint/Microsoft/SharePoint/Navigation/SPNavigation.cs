// Stand-in for SharePoint Server 2013: the navigation of a web (top navigation bar and quick launch).
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Navigation
{
    public sealed class SPNavigation
    {
        private readonly SPWeb web;

        internal SPNavigation(SPWeb web)
        {
            this.web = web;
        }

        public SPWeb Web
        {
            get { return this.web; }
        }

        /// <summary>Whether the web shows its parent's top navigation bar (written at once).</summary>
        public bool UseShared
        {
            get { return this.web.Data.NavigationUseShared; }
            set { FarmStore.Write(f => this.web.Data.NavigationUseShared = value && !this.web.IsRootWeb); }
        }

        /// <summary>The top navigation bar: the web's own, or its parent's when shared.</summary>
        public SPNavigationNodeCollection TopNavigationBar
        {
            get
            {
                SPWeb owner = this.web;
                while (owner.Data.NavigationUseShared && !owner.IsRootWeb)
                {
                    owner = owner.ParentWeb;
                }

                return new SPNavigationNodeCollection(owner, () => owner.Data.TopNavigationBar);
            }
        }

        public SPNavigationNodeCollection QuickLaunch
        {
            get { return new SPNavigationNodeCollection(this.web, () => this.web.Data.QuickLaunch); }
        }
    }
}

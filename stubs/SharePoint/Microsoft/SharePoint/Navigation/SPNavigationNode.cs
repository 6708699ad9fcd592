// Stand-in for SharePoint Server 2013: a node of the navigation of a web.
using System;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Navigation
{
    /// <summary>A navigation node; a new node is stored by adding it to a node collection.</summary>
    public sealed class SPNavigationNode
    {
        private readonly SPNavigation navigation;
        private readonly bool topBar;
        private NavigationNodeData data;

        public SPNavigationNode(string title, string url)
            : this(title, url, false)
        {
        }

        public SPNavigationNode(string title, string url, bool isExternal)
        {
            this.data = new NavigationNodeData { Title = title, Url = url, IsExternal = isExternal };
        }

        internal SPNavigationNode(SPNavigation navigation, bool topBar, NavigationNodeData data)
        {
            this.navigation = navigation;
            this.topBar = topBar;
            this.data = data;
        }

        internal NavigationNodeData Data
        {
            get { return this.data; }
        }

        internal SPNavigation Navigation
        {
            get { return this.navigation; }
        }

        internal bool TopBar
        {
            get { return this.topBar; }
        }

        public int Id
        {
            get { return this.data.Id; }
        }

        public string Title
        {
            get { return this.data.Title; }
            set { this.data.Title = value; }
        }

        public string Url
        {
            get { return this.data.Url; }
            set { this.data.Url = value; }
        }

        public bool IsExternal
        {
            get { return this.data.IsExternal; }
        }

        public bool IsVisible
        {
            get { return this.data.IsVisible; }
            set { this.data.IsVisible = value; }
        }

        public DateTime LastModified
        {
            get { return this.data.LastModified; }
        }

        public SPNavigationNodeCollection Children
        {
            get
            {
                if (this.navigation == null)
                {
                    throw new InvalidOperationException("The navigation node has not been added to a collection.");
                }

                return new SPNavigationNodeCollection(this.navigation, this, this.topBar);
            }
        }

        /// <summary>Writes the node's title, URL and visibility.</summary>
        public void Update()
        {
            if (this.navigation == null)
            {
                throw new InvalidOperationException("The navigation node has not been added to a collection.");
            }

            NavigationNodeData changed = this.data;
            FarmStore.Write(farm =>
            {
                NavigationNodeData stored = SPNavigationNodeCollection.Find(this.topBar ? this.navigation.Data.TopNavigationBar : this.navigation.Data.QuickLaunch, changed.Id);
                if (stored != null)
                {
                    stored.Title = changed.Title;
                    stored.Url = changed.Url;
                    stored.IsVisible = changed.IsVisible;
                    stored.LastModified = DateTime.UtcNow;
                    this.data = stored;
                }
            });
        }

        public void Delete()
        {
            FarmStore.Write(farm => SPNavigationNodeCollection.Remove(this.topBar ? this.navigation.Data.TopNavigationBar : this.navigation.Data.QuickLaunch, this.data.Id));
        }
    }
}

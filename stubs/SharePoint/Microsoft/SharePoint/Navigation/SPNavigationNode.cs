// Stand-in for SharePoint Server 2013: a navigation node (title, URL, visibility, child nodes).
using System;
using System.Collections;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Navigation
{
    public sealed class SPNavigationNode
    {
        private readonly SPWeb web;
        private readonly PendingChanges pending = new PendingChanges();
        private readonly NavigationNodeData detached;

        /// <summary>A new node; adding it to a collection stores it.</summary>
        public SPNavigationNode(string title, string url)
            : this(title, url, false)
        {
        }

        public SPNavigationNode(string title, string url, bool isExternal)
        {
            this.detached = new NavigationNodeData { Title = title, Url = url, IsExternal = isExternal };
        }

        internal SPNavigationNode(SPWeb web, int id)
        {
            this.web = web;
            this.Id = id;
        }

        internal NavigationNodeData Data
        {
            get
            {
                if (this.detached != null)
                {
                    return this.detached;
                }

                NavigationNodeData data = SPNavigationNodeCollection.FindData(this.web.Data.TopNavigationBar, this.Id) ?? SPNavigationNodeCollection.FindData(this.web.Data.QuickLaunch, this.Id);
                if (data == null)
                {
                    throw new SPException("The navigation node " + this.Id + " no longer exists.");
                }

                return data;
            }
        }

        public int Id { get; private set; }

        public string Title
        {
            get { return this.Data.Title; }
            set { this.pending.Set(() => this.Data.Title = value); }
        }

        public string Url
        {
            get { return this.Data.Url; }
            set { this.pending.Set(() => this.Data.Url = value); }
        }

        public bool IsExternal
        {
            get { return this.Data.IsExternal; }
        }

        public bool IsVisible
        {
            get { return this.Data.IsVisible; }
            set { this.pending.Set(() => this.Data.IsVisible = value); }
        }

        public DateTime LastModified
        {
            get { return this.Data.LastModified; }
        }

        public Hashtable Properties
        {
            get { return this.Data.Properties; }
        }

        public SPNavigationNodeCollection Children
        {
            get { return new SPNavigationNodeCollection(this.web, () => this.Data.Children); }
        }

        public void Update()
        {
            if (this.detached == null)
            {
                FarmStore.Write(f =>
                {
                    this.pending.Commit();
                    this.Data.LastModified = DateTime.UtcNow;
                });
            }
        }

        public void Delete()
        {
            FarmStore.Write(f =>
            {
                NavigationNodeData parent = SPNavigationNodeCollection.FindParent(this.web.Data.TopNavigationBar, this.Id) ?? SPNavigationNodeCollection.FindParent(this.web.Data.QuickLaunch, this.Id);
                (parent == null ? this.web.Data.TopNavigationBar : parent.Children).RemoveAll(n => n.Id == this.Id);
                this.web.Data.QuickLaunch.RemoveAll(n => n.Id == this.Id);
            });
        }
    }
}

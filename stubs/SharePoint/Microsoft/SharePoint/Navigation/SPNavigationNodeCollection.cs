// Stand-in for SharePoint Server 2013: the nodes of the top bar, the quick launch or of a node.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Navigation
{
    /// <summary>Nodes of a navigation tree level, in order.</summary>
    public sealed class SPNavigationNodeCollection : IEnumerable
    {
        private readonly SPNavigation navigation;
        private readonly SPNavigationNode parent;
        private readonly bool topBar;

        internal SPNavigationNodeCollection(SPNavigation navigation, SPNavigationNode parent, bool topBar)
        {
            this.navigation = navigation;
            this.parent = parent;
            this.topBar = topBar;
        }

        private List<NavigationNodeData> Nodes
        {
            get
            {
                if (this.parent != null)
                {
                    NavigationNodeData stored = Find(this.Root, this.parent.Id);
                    return stored != null ? stored.Children : new List<NavigationNodeData>();
                }

                return this.Root;
            }
        }

        private List<NavigationNodeData> Root
        {
            get { return this.topBar ? this.navigation.Data.TopNavigationBar : this.navigation.Data.QuickLaunch; }
        }

        public int Count
        {
            get { return this.Nodes.Count; }
        }

        public SPNavigationNode this[int index]
        {
            get { return new SPNavigationNode(this.navigation, this.topBar, this.Nodes[index]); }
        }

        /// <summary>Stores the node as the last of this level and returns the stored node.</summary>
        public SPNavigationNode AddAsLast(SPNavigationNode node)
        {
            NavigationNodeData added = null;
            FarmStore.Write(farm =>
            {
                added = new NavigationNodeData
                {
                    Id = this.navigation.Data.NextNodeId++,
                    Title = node.Title,
                    Url = node.Url,
                    IsExternal = node.IsExternal,
                    IsVisible = node.IsVisible
                };
                this.Nodes.Add(added);
            });
            return new SPNavigationNode(this.navigation, this.topBar, added);
        }

        public IEnumerator GetEnumerator()
        {
            return this.Nodes.ToList().Select(n => new SPNavigationNode(this.navigation, this.topBar, n)).GetEnumerator();
        }

        internal static NavigationNodeData Find(List<NavigationNodeData> nodes, int id)
        {
            foreach (NavigationNodeData node in nodes)
            {
                if (node.Id == id)
                {
                    return node;
                }

                NavigationNodeData child = Find(node.Children, id);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        internal static bool Remove(List<NavigationNodeData> nodes, int id)
        {
            if (nodes.RemoveAll(n => n.Id == id) > 0)
            {
                return true;
            }

            return nodes.Any(n => Remove(n.Children, id));
        }
    }
}

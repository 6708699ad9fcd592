// Stand-in for SharePoint Server 2013: navigation nodes (a bar, or the children of a node).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Navigation
{
    public sealed class SPNavigationNodeCollection : IEnumerable
    {
        private readonly SPWeb web;
        private readonly Func<List<NavigationNodeData>> nodes;

        internal SPNavigationNodeCollection(SPWeb web, Func<List<NavigationNodeData>> nodes)
        {
            this.web = web;
            this.nodes = nodes;
        }

        public int Count
        {
            get { return this.nodes().Count; }
        }

        public SPNavigationNode this[int index]
        {
            get { return new SPNavigationNode(this.web, this.nodes()[index].Id); }
        }

        public SPNavigationNode AddAsLast(SPNavigationNode node)
        {
            return this.Insert(node, int.MaxValue);
        }

        public void Delete(SPNavigationNode node)
        {
            FarmStore.Write(f => this.nodes().RemoveAll(n => n.Id == node.Id));
        }

        public IEnumerator GetEnumerator()
        {
            return this.nodes().Select(n => new SPNavigationNode(this.web, n.Id)).ToList().GetEnumerator();
        }

        internal static NavigationNodeData FindData(List<NavigationNodeData> nodes, int id)
        {
            foreach (NavigationNodeData node in nodes)
            {
                if (node.Id == id)
                {
                    return node;
                }

                NavigationNodeData child = FindData(node.Children, id);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        internal static NavigationNodeData FindParent(List<NavigationNodeData> nodes, int id)
        {
            foreach (NavigationNodeData node in nodes)
            {
                if (node.Children.Any(c => c.Id == id))
                {
                    return node;
                }

                NavigationNodeData parent = FindParent(node.Children, id);
                if (parent != null)
                {
                    return parent;
                }
            }

            return null;
        }

        private SPNavigationNode Insert(SPNavigationNode node, int index)
        {
            int id = 0;
            FarmStore.Write(f =>
            {
                WebData data = this.web.Data;
                NavigationNodeData stored = new NavigationNodeData { Id = data.NextNavigationNodeId++, Title = node.Title, Url = node.Url, IsExternal = node.IsExternal };
                if (!stored.IsExternal && stored.Url != null && !stored.Url.StartsWith("/", StringComparison.Ordinal) && !stored.Url.Contains("://"))
                {
                    stored.Url = Urls.Combine(this.web.ServerRelativeUrl, stored.Url);
                }

                List<NavigationNodeData> list = this.nodes();
                list.Insert(Math.Min(index, list.Count), stored);
                id = stored.Id;
            });
            return new SPNavigationNode(this.web, id);
        }
    }
}

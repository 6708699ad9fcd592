// Stand-in for SharePoint Server 2013: the stored navigation of a web (top bar and quick launch).
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>The navigation of a web: whether it uses the parent's top bar, and its node trees.</summary>
    [Serializable]
    internal class NavigationData
    {
        public bool UseShared;
        public int NextNodeId = 1000;
        public List<NavigationNodeData> TopNavigationBar = new List<NavigationNodeData>();
        public List<NavigationNodeData> QuickLaunch = new List<NavigationNodeData>();
    }

    /// <summary>A navigation node: title, URL, visibility and child nodes.</summary>
    [Serializable]
    internal class NavigationNodeData
    {
        public int Id;
        public string Title;
        public string Url;
        public bool IsExternal;
        public bool IsVisible = true;
        public DateTime LastModified = DateTime.UtcNow;
        public List<NavigationNodeData> Children = new List<NavigationNodeData>();
    }
}

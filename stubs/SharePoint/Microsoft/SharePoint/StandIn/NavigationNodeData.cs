// Stand-in for SharePoint Server 2013: a stored navigation node of a web.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A node of the top navigation bar or quick launch, with its child nodes.</summary>
    [Serializable]
    internal class NavigationNodeData
    {
        public int Id;
        public string Title;
        public string Url;
        public bool IsExternal;
        public bool IsVisible = true;
        public DateTime LastModified = DateTime.UtcNow;
        public Hashtable Properties = new Hashtable();
        public List<NavigationNodeData> Children = new List<NavigationNodeData>();
    }
}

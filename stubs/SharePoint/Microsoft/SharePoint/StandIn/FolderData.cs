// Stand-in for SharePoint Server 2013: the stored state of a folder.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A folder: its web-relative URL and property bag.</summary>
    [Serializable]
    internal class FolderData
    {
        public Guid UniqueId = Guid.NewGuid();
        public string Url;
        public string WelcomePage = string.Empty;
        public DateTime Created = DateTime.UtcNow;
        public DateTime Modified = DateTime.UtcNow;
        public Hashtable Properties = new Hashtable(StringComparer.OrdinalIgnoreCase);
        public List<string> ContentTypeOrder;
    }
}

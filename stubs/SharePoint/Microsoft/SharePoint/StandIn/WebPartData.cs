// Stand-in for SharePoint Server 2013: a Web Part stored on a page.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A Web Part of a page: storage key, zone and its exported properties.</summary>
    [Serializable]
    internal class WebPartData
    {
        public Guid StorageKey = Guid.NewGuid();
        public string ZoneId = string.Empty;
        public int ZoneIndex;
        public string TypeName;
        public bool IsClosed;
        public bool Hidden;
        public Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.Ordinal);
    }
}

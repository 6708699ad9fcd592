// Stand-in for SharePoint Server 2013: one stored version of a list item.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A version of a list item: the field values it had.</summary>
    [Serializable]
    internal class ItemVersionData
    {
        public int VersionId;
        public DateTime Created;
        public int CreatedById;
        public int Level = 1;
        public Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.Ordinal);
    }
}

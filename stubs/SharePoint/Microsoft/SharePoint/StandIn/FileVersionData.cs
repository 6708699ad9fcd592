// Stand-in for SharePoint Server 2013: one stored version of a file.
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A former version of a file: its bytes and who made it when.</summary>
    [Serializable]
    internal class FileVersionData
    {
        public int Id;
        public byte[] Content;
        public DateTime Created;
        public int CreatedById;
        public string CheckInComment = string.Empty;
        public int Level = 1;
        public Hashtable Properties = new Hashtable(StringComparer.OrdinalIgnoreCase);
        [OptionalField]
        public List<WebPartData> WebParts = new List<WebPartData>();
    }
}

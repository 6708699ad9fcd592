// Stand-in for SharePoint Server 2013: the stored state of a file with its versions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A file: its bytes, version, check-out state, versions and property bag.</summary>
    [Serializable]
    internal class FileData
    {
        public Guid UniqueId = Guid.NewGuid();
        public string Name;
        public string Url;
        public byte[] Content = new byte[0];
        public DateTime Created = DateTime.UtcNow;
        public DateTime Modified = DateTime.UtcNow;
        public int AuthorId;
        public int ModifiedById;
        public int UIVersion = 512;
        public int Level = 1;
        public int CheckedOutById;
        public DateTime CheckedOutDate;
        public string CheckInComment = string.Empty;
        public int CustomizedPageStatus;
        public List<FileVersionData> Versions = new List<FileVersionData>();
        public Hashtable Properties = new Hashtable(StringComparer.OrdinalIgnoreCase);
        /// <summary>The bytes saved while the file is checked out (its current version keeps the others until check-in).</summary>
        [OptionalField]
        public byte[] CheckedOutContent;
        /// <summary>Uploaded checked out (the library requires check-out) and not checked in since.</summary>
        [OptionalField]
        public bool NeverCheckedIn;
        [OptionalField]
        public List<WebPartData> WebParts = new List<WebPartData>();
    }
}

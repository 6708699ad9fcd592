// Stand-in for SharePoint Server 2013: a web part stored on a page (its zone and its exported definition).
using System;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A web part of a page: storage key, zone, position, closed state and its definition (.webpart XML).</summary>
    [Serializable]
    internal class WebPartData
    {
        public Guid StorageKey = Guid.NewGuid();
        public string ZoneId;
        public int ZoneIndex;
        public bool IsClosed;
        public string Xml;

        public WebPartData Clone()
        {
            return (WebPartData)this.MemberwiseClone();
        }
    }
}

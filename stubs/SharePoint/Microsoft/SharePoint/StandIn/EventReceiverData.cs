// Stand-in for SharePoint Server 2013: a stored event receiver registration.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>An event receiver registered on a list.</summary>
    [Serializable]
    internal class EventReceiverData
    {
        public Guid Id = Guid.NewGuid();
        public string Name;
        public int Type;
        public string Assembly;
        public string Class;
        public int SequenceNumber;
        public string Data;
    }
}

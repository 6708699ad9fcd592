// Stand-in for SharePoint Server 2013: one row of the configuration database (a persisted object).
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A persisted object as stored: its type, identity, parent and the values of its [Persisted] fields.</summary>
    [Serializable]
    internal class PersistedObjectData
    {
        public string TypeName;
        public Guid Id;
        public string Name;
        public Guid ParentId;
        public int Version;
        /// <summary>Key "DeclaringType.field", value the field's value serialized on its own (so one type that a process cannot load spoils nothing else).</summary>
        public Dictionary<string, byte[]> Fields = new Dictionary<string, byte[]>();
    }
}

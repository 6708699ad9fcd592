// Stand-in for SharePoint Server 2013: stored workflow associations and started workflow instances.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A workflow associated with a list or content type.</summary>
    [Serializable]
    internal class WorkflowAssociationData
    {
        public string Name;
        public bool Enabled = true;
        public bool AutoStartCreate;
        public string AssociationData = string.Empty;
        public string ContentTypeId;
    }

    /// <summary>A workflow started on an item.</summary>
    [Serializable]
    internal class WorkflowInstanceData
    {
        public string EventData;
        public int RunOptions;
        public int AuthorId;
        public DateTime Created = DateTime.UtcNow;
    }
}

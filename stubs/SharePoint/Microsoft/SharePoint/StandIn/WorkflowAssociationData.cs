// Stand-in for SharePoint Server 2013: a stored workflow association of a list or content type.
using System;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A workflow (2010) associated with a list or content type: its template, name, start options and data.</summary>
    [Serializable]
    internal class WorkflowAssociationData
    {
        public Guid Id = Guid.NewGuid();
        public Guid BaseId;
        public string Name;
        public bool Enabled = true;
        public bool AutoStartCreate;
        public bool AutoStartChange;
        public bool AllowManual = true;
        public string AssociationData;
        public string ContentTypeId;
    }
}

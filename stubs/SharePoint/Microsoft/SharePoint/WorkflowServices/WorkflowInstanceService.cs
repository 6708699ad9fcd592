// Stand-in for SharePoint Server 2013: the instance service of the SharePoint 2013 workflow platform.
using System;

namespace Microsoft.SharePoint.WorkflowServices
{
    /// <summary>Reads workflow instances; only a connected manager hands one out (none here).</summary>
    public abstract class WorkflowInstanceService
    {
        public abstract Guid StartWorkflowOnListItem(WorkflowSubscription subscription, int itemId, System.Collections.Generic.IDictionary<string, object> payload);

        public abstract WorkflowInstance GetInstance(Guid instanceId);
    }
}

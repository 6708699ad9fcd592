// Stand-in for SharePoint Server 2013: a workflow started on an item.
using System;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Workflow
{
    public sealed class SPWorkflow
    {
        private readonly WorkflowInstanceData data;

        internal SPWorkflow(WorkflowInstanceData data)
        {
            this.data = data;
        }

        public DateTime Created
        {
            get { return this.data.Created; }
        }
    }
}

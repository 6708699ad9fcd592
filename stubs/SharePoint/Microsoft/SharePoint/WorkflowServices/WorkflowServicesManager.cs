// Stand-in for SharePoint Server 2013: the client of the SharePoint 2013 workflow platform (Workflow Manager).
using System;

namespace Microsoft.SharePoint.WorkflowServices
{
    /// <summary>
    /// The workflow services of a web. No Workflow Manager farm stands beside the stand-in farm, so
    /// the services are never connected, and asking for one of them fails as SharePoint does.
    /// </summary>
    public class WorkflowServicesManager
    {
        private readonly SPWeb web;

        public WorkflowServicesManager(SPWeb web)
        {
            if (web == null)
            {
                throw new ArgumentNullException("web");
            }

            this.web = web;
        }

        public bool IsConnected
        {
            get { return false; }
        }

        public WorkflowSubscriptionService GetWorkflowSubscriptionService()
        {
            throw new InvalidOperationException(string.Format("The web '{0}' is not connected to a workflow service.", this.web.Url));
        }

        public WorkflowInstanceService GetWorkflowInstanceService()
        {
            throw new InvalidOperationException(string.Format("The web '{0}' is not connected to a workflow service.", this.web.Url));
        }
    }
}

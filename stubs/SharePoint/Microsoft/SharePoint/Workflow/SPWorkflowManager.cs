// Stand-in for SharePoint Server 2013: starts workflows on items of a site collection.
using System;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Workflow
{
    /// <summary>
    /// Starting a workflow records an instance of the association on the item (the stand-in has no
    /// workflow host that would run it further).
    /// </summary>
    public sealed class SPWorkflowManager
    {
        private readonly SPSite site;

        internal SPWorkflowManager(SPSite site)
        {
            this.site = site;
        }

        public SPWorkflow StartWorkflow(object context, SPWorkflowAssociation association, string eventData, SPWorkflowRunOptions runOptions)
        {
            SPListItem item = context as SPListItem;
            if (item == null || association == null)
            {
                throw new ArgumentException("A workflow is started on a list item with an association.");
            }

            if (!association.Enabled)
            {
                throw new SPException("The workflow association " + association.Name + " is not enabled.");
            }

            var instance = new WorkflowInstanceData
            {
                EventData = eventData,
                RunOptions = (int)runOptions,
                AuthorId = item.Web.CurrentUser != null ? item.Web.CurrentUser.ID : 0
            };
            FarmStore.Write(farm => item.Data.Workflows.Add(instance));
            return new SPWorkflow(instance);
        }
    }
}

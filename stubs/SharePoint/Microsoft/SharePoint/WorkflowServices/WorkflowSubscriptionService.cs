// Stand-in for SharePoint Server 2013: the subscription service of the SharePoint 2013 workflow platform.
using System;

namespace Microsoft.SharePoint.WorkflowServices
{
    /// <summary>Reads the workflow subscriptions of lists; only a connected manager hands one out (none here).</summary>
    public abstract class WorkflowSubscriptionService
    {
        public abstract WorkflowSubscriptionCollection EnumerateSubscriptionsByList(Guid listId);
    }
}

// Stand-in for SharePoint Server 2013: workflow subscriptions read from the subscription service.
using System.Collections.Generic;

namespace Microsoft.SharePoint.WorkflowServices
{
    public class WorkflowSubscriptionCollection : List<WorkflowSubscription>
    {
    }
}

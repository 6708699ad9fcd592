// Stand-in for SharePoint Server 2013: the service SharePoint's workflow host gives activities.
using System;

namespace Microsoft.SharePoint.Workflow
{
    /// <summary>What workflow activities ask SharePoint to do; here, writing to the workflow history list.</summary>
    public interface ISharePointService
    {
        void LogToHistoryList(Guid workflowId, SPWorkflowHistoryEventType eventId, int userId, TimeSpan duration, string outcome, string description, string otherData);
    }
}

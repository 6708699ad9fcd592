// Stand-in for SharePoint Server 2013: the ISharePointService that SharePoint's workflow host adds to its workflow runtime.
using System;

namespace Microsoft.SharePoint.Workflow
{
    /// <summary>
    /// Writes an activity's history entries to the "Workflow History" list of the web the workflow
    /// runs in, making the list on first use (SharePoint makes it when a workflow is associated).
    /// </summary>
    public class SPWinOESharePointService : ISharePointService
    {
        internal const string HistoryListTitle = "Workflow History";

        private readonly SPWeb web;

        public SPWinOESharePointService(SPWeb web)
        {
            if (web == null) throw new ArgumentNullException("web");
            this.web = web;
        }

        public void LogToHistoryList(Guid workflowId, SPWorkflowHistoryEventType eventId, int userId, TimeSpan duration, string outcome, string description, string otherData)
        {
            SPList history = this.web.Lists.TryGetList(HistoryListTitle);
            if (history == null)
            {
                history = this.web.Lists[this.web.Lists.Add(HistoryListTitle, string.Empty, "Lists/WorkflowHistory", SPListTemplateType.WorkflowHistory)];
            }

            SPListItem entry = history.AddItem();
            entry["WorkflowInstance"] = workflowId.ToString("B");
            entry["Event"] = (int)eventId;
            entry["User"] = userId;
            entry["Occurred"] = DateTime.Now;
            entry["Duration"] = duration.TotalSeconds;
            entry["Outcome"] = outcome;
            entry["Description"] = description;
            entry["Data"] = otherData;
            entry.Update();
        }
    }
}

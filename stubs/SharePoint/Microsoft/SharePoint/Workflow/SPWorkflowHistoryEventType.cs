// Stand-in for SharePoint Server 2013: the kind of an entry in a workflow's history list.
namespace Microsoft.SharePoint.Workflow
{
    public enum SPWorkflowHistoryEventType
    {
        WorkflowError = 10,
        WorkflowComment = 11,
    }
}

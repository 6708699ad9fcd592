// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel): the execution states of an activity.
namespace System.Workflow.ComponentModel
{
    public enum ActivityExecutionStatus
    {
        Closed = 3,
    }
}

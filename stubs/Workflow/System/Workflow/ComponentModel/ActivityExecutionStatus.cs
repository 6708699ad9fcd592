// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel): the execution states of an activity.
namespace System.Workflow.ComponentModel
{
    public enum ActivityExecutionStatus
    {
        Initialized = 0,
        Executing = 1,
        Canceling = 2,
        Closed = 3,
        Compensating = 4,
        Faulting = 5,
    }
}

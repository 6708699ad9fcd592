// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Runtime): a workflow ran to its end.
namespace System.Workflow.Runtime
{
    public class WorkflowCompletedEventArgs : WorkflowEventArgs
    {
        internal WorkflowCompletedEventArgs()
        {
        }
    }
}

// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Runtime): a workflow ended by an exception no activity handled.
using System;

namespace System.Workflow.Runtime
{
    public class WorkflowTerminatedEventArgs : WorkflowEventArgs
    {
        internal WorkflowTerminatedEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}

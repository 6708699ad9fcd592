// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Runtime): the base of the runtime's workflow events.
using System;

namespace System.Workflow.Runtime
{
    public class WorkflowEventArgs : EventArgs
    {
        internal WorkflowEventArgs()
        {
        }
    }
}

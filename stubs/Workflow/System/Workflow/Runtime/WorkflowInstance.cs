// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Runtime): one created workflow.
using System;
using System.Workflow.ComponentModel;

namespace System.Workflow.Runtime
{
    public sealed class WorkflowInstance
    {
        private readonly WorkflowRuntime runtime;

        internal WorkflowInstance(WorkflowRuntime runtime, Guid instanceId, Activity workflow)
        {
            this.runtime = runtime;
            this.InstanceId = instanceId;
            this.Workflow = workflow;
        }

        public Guid InstanceId { get; private set; }

        internal Activity Workflow { get; private set; }

        /// <summary>Starts the workflow; it runs on the runtime's scheduler thread.</summary>
        public void Start()
        {
            this.runtime.Schedule(this);
        }
    }
}

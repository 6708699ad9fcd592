// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Activities): a workflow that runs its activities one after another.
using System;
using System.Workflow.ComponentModel;

namespace System.Workflow.Activities
{
    /// <summary>The root of a sequential workflow: runs its child activities in order, in its own context.</summary>
    [Serializable]
    public class SequentialWorkflowActivity : CompositeActivity
    {
        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            foreach (Activity activity in this.Activities)
            {
                executionContext.ExecuteActivity(activity);
            }
            return ActivityExecutionStatus.Closed;
        }
    }
}

// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel): the base of every workflow step.
using System;

namespace System.Workflow.ComponentModel
{
    /// <summary>A step of a workflow; the runtime calls <see cref="Execute"/> through its execution context.</summary>
    [Serializable]
    public class Activity : DependencyObject
    {
        public Activity()
        {
            this.Name = this.GetType().Name;
        }

        public string Name { get; set; }

        /// <summary>Does the activity's work; returns Closed when it is done.</summary>
        protected internal virtual ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return ActivityExecutionStatus.Closed;
        }
    }
}

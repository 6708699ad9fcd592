// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel): what an executing activity reaches the runtime through.
using System;

namespace System.Workflow.ComponentModel
{
    /// <summary>
    /// The context an activity executes in: the services the host added to the runtime, and the
    /// context's identity. Child activities of a sequence run in their parent's context.
    /// </summary>
    public sealed class ActivityExecutionContext : IServiceProvider
    {
        private readonly IServiceProvider services;

        /// <summary>Only the workflow runtime creates contexts.</summary>
        internal ActivityExecutionContext(Guid contextGuid, IServiceProvider services)
        {
            this.ContextGuid = contextGuid;
            this.services = services;
        }

        public Guid ContextGuid { get; private set; }

        public object GetService(Type serviceType)
        {
            return this.services.GetService(serviceType);
        }

        public T GetService<T>()
        {
            return (T)this.GetService(typeof(T));
        }

        /// <summary>Runs an activity in this context to its end; a failure of the activity is thrown on.</summary>
        public void ExecuteActivity(Activity activity)
        {
            if (activity == null) throw new ArgumentNullException("activity");
            ActivityExecutionStatus status = activity.Execute(this);
            if (status != ActivityExecutionStatus.Closed)
            {
                throw new InvalidOperationException("Activity '" + activity.Name + "' did not close; only activities that complete in Execute are run here.");
            }
        }
    }
}

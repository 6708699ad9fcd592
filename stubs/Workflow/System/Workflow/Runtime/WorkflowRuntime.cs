// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Runtime): the engine a host runs workflows in.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Workflow.ComponentModel;

namespace System.Workflow.Runtime
{
    /// <summary>
    /// Hosts workflow instances: holds the services the host adds (activities reach them through
    /// their execution context), creates instances from a workflow type with its named arguments,
    /// and runs a started instance on the thread pool, raising WorkflowCompleted or
    /// WorkflowTerminated when it ends.
    /// </summary>
    public class WorkflowRuntime : IServiceProvider, IDisposable
    {
        private readonly List<object> services = new List<object>();

        public event EventHandler<WorkflowCompletedEventArgs> WorkflowCompleted;

        public event EventHandler<WorkflowTerminatedEventArgs> WorkflowTerminated;

        public bool IsStarted { get; private set; }

        public void AddService(object service)
        {
            if (service == null) throw new ArgumentNullException("service");
            lock (this.services)
            {
                this.services.Add(service);
            }
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == null) throw new ArgumentNullException("serviceType");
            lock (this.services)
            {
                if (serviceType.IsInstanceOfType(this))
                {
                    return this;
                }
                return this.services.Find(serviceType.IsInstanceOfType);
            }
        }

        public void StartRuntime()
        {
            // The stub only sets the flag, while the WF3 runtime also starts its added runtime
            // services and raises its Started event.
            this.IsStarted = true;
        }

        public void StopRuntime()
        {
            // The stub only clears the flag, while the WF3 runtime also stops its runtime services
            // and unloads its running instances.
            this.IsStarted = false;
        }

        /// <summary>Creates the workflow and sets each named argument on the public property of that name.</summary>
        public WorkflowInstance CreateWorkflow(Type workflowType, Dictionary<string, object> namedArgumentValues)
        {
            if (workflowType == null) throw new ArgumentNullException("workflowType");
            if (!typeof(Activity).IsAssignableFrom(workflowType))
            {
                throw new ArgumentException("The workflow type must derive from Activity.", "workflowType");
            }
            this.StartRuntime();
            Activity workflow = (Activity)Activator.CreateInstance(workflowType);
            if (namedArgumentValues != null)
            {
                foreach (KeyValuePair<string, object> argument in namedArgumentValues)
                {
                    PropertyInfo property = workflowType.GetProperty(argument.Key, BindingFlags.Public | BindingFlags.Instance);
                    if (property == null || !property.CanWrite)
                    {
                        throw new ArgumentException("The workflow has no settable property '" + argument.Key + "'.", "namedArgumentValues");
                    }
                    property.SetValue(workflow, argument.Value, null);
                }
            }
            return new WorkflowInstance(this, Guid.NewGuid(), workflow);
        }

        /// <summary>Runs the instance's root activity on a pool thread.</summary>
        internal void Schedule(WorkflowInstance instance)
        {
            if (!this.IsStarted)
            {
                throw new InvalidOperationException("The workflow runtime is not started.");
            }
            ThreadPool.QueueUserWorkItem(state => this.Run(instance));
        }

        private void Run(WorkflowInstance instance)
        {
            try
            {
                ActivityExecutionContext context = new ActivityExecutionContext(instance.InstanceId, this);
                context.ExecuteActivity(instance.Workflow);
            }
            catch (Exception e)
            {
                EventHandler<WorkflowTerminatedEventArgs> terminated = this.WorkflowTerminated;
                if (terminated != null)
                {
                    terminated(this, new WorkflowTerminatedEventArgs(e));
                }
                return;
            }

            EventHandler<WorkflowCompletedEventArgs> completed = this.WorkflowCompleted;
            if (completed != null)
            {
                completed(this, new WorkflowCompletedEventArgs());
            }
        }

        public void Dispose()
        {
            this.StopRuntime();
        }
    }
}

// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel): an activity that holds other activities.
using System;
using System.Collections.ObjectModel;

namespace System.Workflow.ComponentModel
{
    [Serializable]
    public class CompositeActivity : Activity
    {
        public CompositeActivity()
        {
            this.Activities = new ActivityCollection();
        }

        public ActivityCollection Activities { get; private set; }
    }

    /// <summary>The child activities of a <see cref="CompositeActivity"/>.</summary>
    [Serializable]
    public sealed class ActivityCollection : Collection<Activity>
    {
        internal ActivityCollection()
        {
        }
    }
}

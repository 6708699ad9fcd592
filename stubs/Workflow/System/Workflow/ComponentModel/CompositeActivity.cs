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
            this.Activities = new ActivityCollection(this);
        }

        public ActivityCollection Activities { get; private set; }
    }

    /// <summary>The child activities of a <see cref="CompositeActivity"/>, each knowing its parent.</summary>
    [Serializable]
    public sealed class ActivityCollection : Collection<Activity>
    {
        private readonly CompositeActivity owner;

        internal ActivityCollection(CompositeActivity owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Activity item)
        {
            if (item == null) throw new ArgumentNullException("item");
            item.Parent = this.owner;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, Activity item)
        {
            if (item == null) throw new ArgumentNullException("item");
            this[index].Parent = null;
            item.Parent = this.owner;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }
}

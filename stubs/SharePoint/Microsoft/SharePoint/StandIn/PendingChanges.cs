// Stand-in for SharePoint Server 2013: property changes of a handle that its Update writes.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>
    /// A setter's change is applied to the data at once and remembered; Update (inside FarmStore.Write)
    /// applies the changes again when the farm was read again from its file in between.
    /// </summary>
    internal sealed class PendingChanges
    {
        private readonly List<Action> changes = new List<Action>();
        private int generation;

        public void Set(Action change)
        {
            if (this.changes.Count == 0)
            {
                this.generation = FarmStore.Generation;
            }

            change();
            this.changes.Add(change);
        }

        /// <summary>Call inside FarmStore.Write.</summary>
        public void Commit()
        {
            if (this.generation != FarmStore.Generation)
            {
                foreach (Action change in this.changes)
                {
                    change();
                }
            }

            this.changes.Clear();
        }
    }
}

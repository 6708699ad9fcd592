// Stand-in for SharePoint Server 2013: a workflow subscription (a 2013 workflow associated with a list).
using System.Collections.Generic;

namespace Microsoft.SharePoint.WorkflowServices
{
    public class WorkflowSubscription
    {
        private readonly List<string> eventTypes = new List<string>();

        public string Name { get; set; }

        public bool Enabled { get; set; }

        /// <summary>The events that start the workflow ("ItemAdded", "ItemUpdated", "WorkflowStart").</summary>
        public IList<string> EventTypes
        {
            get { return this.eventTypes; }
        }
    }
}

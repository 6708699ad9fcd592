// Stand-in for SharePoint Server 2013: a running instance of a SharePoint 2013 workflow.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.WorkflowServices
{
    public class WorkflowInstance
    {
        private readonly IDictionary<string, string> properties = new Dictionary<string, string>();

        public Guid Id { get; set; }

        /// <summary>The instance's activation properties (initiator, item, list …).</summary>
        public IDictionary<string, string> Properties
        {
            get { return this.properties; }
        }
    }
}

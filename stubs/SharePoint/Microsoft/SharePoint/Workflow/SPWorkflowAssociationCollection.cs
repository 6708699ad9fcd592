// Stand-in for SharePoint Server 2013: the workflow associations of a list or content type.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Workflow
{
    public sealed class SPWorkflowAssociationCollection : IEnumerable
    {
        private readonly List<SPWorkflowAssociation> associations;

        internal SPWorkflowAssociationCollection(IEnumerable<WorkflowAssociationData> data, SPContentType contentType)
        {
            this.associations = (data ?? new List<WorkflowAssociationData>()).Select(d => new SPWorkflowAssociation(d, contentType)).ToList();
        }

        public int Count
        {
            get { return this.associations.Count; }
        }

        /// <summary>
        /// Only lookup by position is offered here, while SharePoint's collection also finds an
        /// association by its Guid.
        /// </summary>
        public SPWorkflowAssociation this[int index]
        {
            get { return this.associations[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return this.associations.GetEnumerator();
        }
    }
}

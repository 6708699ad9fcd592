// Stand-in for SharePoint Server 2013: the workflow associations of a list or content type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Workflow
{
    public sealed class SPWorkflowAssociationCollection : IEnumerable
    {
        private readonly SPList list;
        private readonly SPContentType contentType;
        private readonly Func<List<WorkflowAssociationData>> stored;

        internal SPWorkflowAssociationCollection(SPList list, SPContentType contentType, Func<List<WorkflowAssociationData>> stored)
        {
            this.list = list;
            this.contentType = contentType;
            this.stored = stored;
        }

        public int Count
        {
            get { return this.stored().Count; }
        }

        public SPWorkflowAssociation this[int index]
        {
            get { return new SPWorkflowAssociation(this.list, this.contentType, this.stored()[index]); }
        }

        public SPWorkflowAssociation this[Guid associationId]
        {
            get
            {
                WorkflowAssociationData data = this.stored().FirstOrDefault(a => a.Id == associationId);
                return data == null ? null : new SPWorkflowAssociation(this.list, this.contentType, data);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return this.stored().Select(a => new SPWorkflowAssociation(this.list, this.contentType, a)).ToList().GetEnumerator();
        }
    }
}

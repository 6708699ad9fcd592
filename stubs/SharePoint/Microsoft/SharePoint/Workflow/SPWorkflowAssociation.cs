// Stand-in for SharePoint Server 2013: a workflow associated with a list or a content type.
using System;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Workflow
{
    public sealed class SPWorkflowAssociation
    {
        private readonly WorkflowAssociationData data;
        private readonly SPContentType contentType;

        internal SPWorkflowAssociation(WorkflowAssociationData data, SPContentType contentType)
        {
            this.data = data;
            this.contentType = contentType;
        }

        internal WorkflowAssociationData Data
        {
            get { return this.data; }
        }

        public string Name
        {
            get { return this.data.Name; }
        }

        public bool Enabled
        {
            get { return this.data.Enabled; }
        }

        public bool AutoStartCreate
        {
            get { return this.data.AutoStartCreate; }
        }

        public string AssociationData
        {
            get { return this.data.AssociationData; }
        }

        /// <summary>The content type the workflow is associated with, or null for a list association.</summary>
        public SPContentType ParentContentType
        {
            get { return this.contentType; }
        }
    }
}

// Stand-in for SharePoint Server 2013: a workflow (2010) associated with a list or content type.
using System;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Workflow
{
    public sealed class SPWorkflowAssociation
    {
        private readonly WorkflowAssociationData data;

        internal SPWorkflowAssociation(SPList list, SPContentType contentType, WorkflowAssociationData data)
        {
            this.ParentList = list;
            this.ParentContentType = contentType;
            this.data = data;
        }

        public Guid Id
        {
            get { return this.data.Id; }
        }

        /// <summary>The workflow template's id.</summary>
        public Guid BaseId
        {
            get { return this.data.BaseId; }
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

        public bool AutoStartChange
        {
            get { return this.data.AutoStartChange; }
        }

        public bool AllowManual
        {
            get { return this.data.AllowManual; }
        }

        public string AssociationData
        {
            get { return this.data.AssociationData; }
        }

        public SPList ParentList { get; private set; }

        /// <summary>The content type the workflow is associated with; null for a list association.</summary>
        public SPContentType ParentContentType { get; private set; }
    }
}

// Stand-in for SharePoint Server 2013: starts workflows (2010) on items.
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Workflow
{
    /// <summary>A workflow starts from its template, which a feature installs in the farm; the stand-in farm runs no workflow templates.</summary>
    public sealed class SPWorkflowManager
    {
        private readonly SPSite site;

        internal SPWorkflowManager(SPSite site)
        {
            this.site = site;
        }

        public void StartWorkflow(object context, SPWorkflowAssociation association, string eventData, SPWorkflowRunOptions runOptions)
        {
            SPFeatureDefinition template = SPFarm.Local.FeatureDefinitions[association.BaseId];
            throw new SPException("The workflow template " + association.BaseId + " of \"" + association.Name + "\" is not installed in this farm" + (template == null ? "." : " as a workflow template."));
        }
    }
}

/*
 * Sets up CopyMove when its farm feature is activated and tears it down when the feature is
 * deactivated. Activation enables CopyMove, creates or registers a series of timer jobs and adds
 * one web.config modification to the content web service. Deactivation removes those jobs and
 * retracts every web.config modification owned by "BRIRERELCopyMove". That owner string links the
 * three private helpers: deploy checks for it to avoid adding a duplicate,
 * GetAuthorizedTypeModification stamps it on the entry, and retract removes entries by it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;

namespace AldaTec.CopyMove.Administration
{
   /// <summary>
    /// Provides code to execute when the CopyMove farm-scoped feature is activated and deactivated.
    /// </summary>
    public class FarmFeatureReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Initializes a new instance of the FarmFeatureReceiver class.
        /// </summary>
        public FarmFeatureReceiver() { }

        /// <summary>
        /// Performs actions when the Feature is activated.
        /// </summary>
        /// <param name="properties">Properties of the Feature.</param>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            CopyMoveInfo.Enable();
            TemporaryFilesCleanupJob.Create();
            LinksListCleanupJob.Create();
            // UpgradeJob.Enable schedules a one-time upgrade run about 30 seconds from now, so
            // site collections are upgraded after activation finishes rather than inside it.
            UpgradeJob.Enable();
            DeployWebConfigChanges();
            // The data store, user links and timer service jobs.
            UserLinkListCreateJob.Register();
            CopyMoveSiteCreateJob.CreateJobInstance();
            UserLinkListCleanupJob.Register();
            CopyMoveSiteCleanupJob.CreateJobInstance();
            UpdateSiteCollectionSettingsJob.Create();
            CopyMoveTimerServiceJob.CreateJobInstances();
        }

        /// <summary>
        /// Performs actions before the Feature is deactivated.
        /// </summary>
        /// <param name="properties">Properties of the Feature.</param>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            TemporaryFilesCleanupJob.Remove();
            LinksListCleanupJob.Remove();
            RetractWebConfigChanges();
            UserLinkListCreateJob.Unregister();
            CopyMoveSiteCreateJob.RemoveJobInstance();
            UserLinkListCleanupJob.Unregister();
            CopyMoveSiteCleanupJob.RemoveJobInstance();
            UpdateSiteCollectionSettingsJob.Remove();
            CopyMoveTimerServiceJob.RemoveJobInstances();
        }

        [SuppressMessage("SPCAF.Rules.DeploymentGroup", "SPC060209:DoNotDeploySPWebConfigModificationsViaFeatures", Justification = "By design - needed to deploy authorizedType elements for CopyMove workflow actions to existing Web Applications.")]
        private static void DeployWebConfigChanges()
        {
            SPWebService svc = SPWebService.ContentService;
            // Check to ensure changes don't already exist before setting
            if (!svc.WebConfigModifications.Any(M => M.Owner == "BRIRERELCopyMove"))
            {
                // Add new config modifications, and push to all existing servers
                svc.WebConfigModifications.Add(GetAuthorizedTypeModification());
                // Update persists the changed modification collection first;
                // ApplyWebConfigModifications then pushes the stored entries out to the web
                // applications' web.config files.
                svc.Update();
                svc.ApplyWebConfigModifications();
            }
        }

        [SuppressMessage("SPCAF.Rules.DeploymentGroup", "SPC060209:DoNotDeploySPWebConfigModificationsViaFeatures", Justification = "By design - needed to retract authorizedType elements for CopyMove workflow actions from existing Web Applications.")]
        private static void RetractWebConfigChanges()
        {
            SPWebService svc = SPWebService.ContentService;
            // The index only advances when nothing is removed, because RemoveAt shifts later
            // entries down. For entries [A(owner), B(owner), C]: at i=0, A is removed and B moves
            // to 0; B is removed; C is kept and i becomes 1, which ends the loop.
            for (int i = 0; i < svc.WebConfigModifications.Count; )
            {
                SPWebConfigModification modification = svc.WebConfigModifications[i];
                if (modification.Owner == "BRIRERELCopyMove")
                {
                    svc.WebConfigModifications.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            // This runs even when no entry matched, so the apply step is always performed on
            // deactivation.
            svc.Update();
            svc.ApplyWebConfigModifications();
        }


        /// <summary>
        /// Builds an EnsureChildNode entry under the targetFx v4.0 node of the workflow compiler's
        /// authorizedTypes. Name is the XPath SharePoint uses to find the node, so its attributes
        /// must stay identical to those in Value, which is the element inserted. TypeName="*"
        /// authorizes every type in the AldaTec.CopyMove.Workflow namespace of that assembly.
        /// </summary>
        private static SPWebConfigModification GetAuthorizedTypeModification()
        {
            string assemblyDescriptor = "AldaTec.CopyMove.Workflow, Version=4.0.0.0, Culture=neutral, PublicKeyToken=9e95445247029289";

            var modification = new SPWebConfigModification()
            {
                Owner = "BRIRERELCopyMove",
                Path = "configuration/System.Workflow.ComponentModel.WorkflowCompiler/authorizedTypes/targetFx[@version='v4.0']",
                Name = string.Format("authorizedType[@Assembly='{0}'][@Namespace='{1}'][@TypeName='*'][@Authorized='True']", assemblyDescriptor, "AldaTec.CopyMove.Workflow"),
                Sequence = 0,
                Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode,
                Value = string.Format("<authorizedType Assembly=\"{0}\" Namespace=\"{1}\" TypeName=\"*\" Authorized=\"True\" />", assemblyDescriptor, "AldaTec.CopyMove.Workflow")
            };
            return modification;
        }
    }
}

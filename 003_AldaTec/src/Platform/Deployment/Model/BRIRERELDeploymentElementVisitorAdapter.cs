/*
 * Gives a do-nothing implementation of every Visit overload so that a visitor can derive from this
 * class and override only the element types it cares about. An element's Accept override calls
 * visitor.Visit(this, context), and the compile-time type of this picks the overload here; any
 * type not overridden is silently skipped. The context object is handed through untouched, so
 * callers can use it to carry state across visits. The bodies are empty and do not descend into
 * child elements, so a derived visitor or its caller decides whether and how children are walked.
 */
namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Provides an adapter to the <see cref="T:AldaTec.Platform.Deployment.Model.ISPPDeploymentElementVisitor"/> interface.
    /// </summary>
    public class BRIRERELDeploymentElementVisitorAdapter : ISPPDeploymentElementVisitor, AldaTec.ComponentModel.IElementVisitor
    {
        /// <summary>
        /// The class is not abstract, so an instance used directly accepts every element and does
        /// nothing with it.
        /// </summary>
        public BRIRERELDeploymentElementVisitorAdapter()
        {            
        }

        /// <summary>
        /// The manifest, root and statistics overloads sit beside the element overloads, so one
        /// visitor can handle package-level objects as well as site content.
        /// </summary>
        public virtual void Visit(BRIRERELDeploymentManifest manifest, object context)
        {
        }

        public virtual void Visit(BRIRERELRootElement element, object context)
        {
        }

        public virtual void Visit(BRIRERELDeploymentStatistics statistics, object context)
        {
        }

        /// <summary>
        /// Files and their versions have separate overloads, so overriding this one does not reach
        /// BRIRERELFileVersionElement instances.
        /// </summary>
        public virtual void Visit(BRIRERELFileElement document, object context)
        {
        }

        public virtual void Visit(BRIRERELFileVersionElement version, object context)
        {
        }

        /// <summary>
        /// Each concrete field type has its own overload and there is none for the abstract
        /// BRIRERELFieldElement, so handling all fields the same way means overriding every field
        /// overload listed from here on.
        /// </summary>
        public virtual void Visit(BRIRERELFieldBooleanElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldCalculatedElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldComputedElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldCurrencyElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldDecimalElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldNumberElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldDateTimeElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldGuidElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldIntegerElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldTextElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldMultiLineTextElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldChoiceElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldMultiChoiceElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldLookupElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELTaxonomyFieldElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldUrlElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldUserElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELBusinessDataFieldElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldCustomElement field, object context)
        {
        }

        /// <summary>
        /// Field references and field values are separate from field definitions, so a visitor
        /// overriding the typed field overloads above does not see them.
        /// </summary>
        public virtual void Visit(BRIRERELFieldRefElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFieldValueElement field, object context)
        {
        }

        public virtual void Visit(BRIRERELFolderElement folder, object context)
        {
        }

        public virtual void Visit(BRIRERELListElement list, object context)
        {
        }

        public virtual void Visit(BRIRERELListViewElement view, object context)
        {
        }

        public virtual void Visit(BRIRERELContentTypeElement contentType, object context)
        {
        }

        /// <summary>
        /// List items and their versions dispatch separately, just like files and file versions.
        /// </summary>
        public virtual void Visit(BRIRERELListItemElement item, object context)
        {
        }

        public virtual void Visit(BRIRERELListItemVersionElement item, object context)
        {
        }

        public virtual void Visit(BRIRERELAttachmentElement attachment, object context)
        {
        }

        public virtual void Visit(BRIRERELPropertyElement item, object context)
        {
        }

        public virtual void Visit(BRIRERELSiteElement site, object context)
        {
        }

        public virtual void Visit(BRIRERELWebElement web, object context)
        {
        }

        public virtual void Visit(BRIRERELRegionalSettingsElement settings, object context)
        {
        }

        public virtual void Visit(BRIRERELAuditSettingsElement settings, object context)
        {
        }

        public virtual void Visit(BRIRERELNavigationElement navigation, object context)
        {
        }

        public virtual void Visit(BRIRERELNavigationNodeElement node, object context)
        {
        }

        public virtual void Visit(BRIRERELUserElement user, object context)
        {
        }

        public virtual void Visit(BRIRERELGroupElement group, object context)
        {
        }

        /// <summary>
        /// Users, groups and members each have their own overload, so work on group membership
        /// needs an override here as well as on the group.
        /// </summary>
        public virtual void Visit(BRIRERELMemberElement member, object context)
        {            
        }

        /// <summary>
        /// BRIRERELFeatureElement.Accept resolves here, with DefinitionId carrying the feature to
        /// look up.
        /// </summary>
        public virtual void Visit(BRIRERELFeatureElement feature, object context)
        {            
        }

        public virtual void Visit(BRIRERELRoleAssignmentElement role, object context)
        {            
        }

        public virtual void Visit(BRIRERELRoleDefinitionElement role, object context)
        {
        }

        public virtual void Visit(BRIRERELWebPartElement part, object context)
        {
        }

        public virtual void Visit(BRIRERELEventReceiverDefinitionElement eventReceiverDefinition, object context)
        {
        }

        /// <summary>
        /// BRIRERELDocumentTemplateElement.Accept resolves here, not to the content type overload,
        /// even when the template was built with a content type parent.
        /// </summary>
        public virtual void Visit(BRIRERELDocumentTemplateElement template, object context)
        {
        }

        public virtual void Visit(BRIRERELStringElement str, object context)
        {
        }
    }
}

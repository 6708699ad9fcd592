using System;
using System.Collections.Generic;
using System.Linq;
using AldaTec.ComponentModel;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Определяет методы, необходимые для построения пакетов.
    /// </summary>
    public interface ISPPDeploymentElementVisitor : IElementVisitor
    {
        /// <summary>
        /// Оответствует элементу-манифесту
        /// </summary>
        void Visit(BRIRERELDeploymentManifest manifest, object context);

        /// <summary>
        /// Соответствует корневому элементу - потомку Deployment.
        /// </summary>
        void Visit(BRIRERELRootElement element, object context);

        /// <summary>
        /// Соответствует элементу статистики
        /// </summary>
        void Visit(BRIRERELDeploymentStatistics statistics, object context);

        /// <summary>
        /// Оответствует элементу-контейнеру вида Documents/17/Sub/Document_en-us.doc or Documents/22/Document_en-us.doc
        /// </summary>
        void Visit(BRIRERELFileElement document, object context);

        /// <summary>
        /// Соответствует File.Versions[xxx]
        /// </summary>
        void Visit(BRIRERELFileVersionElement version, object context);

        /// <summary>
        /// Соответствует SPField() вида Boolean
        /// </summary>
        void Visit(BRIRERELFieldBooleanElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида Calculated
        /// </summary>
        void Visit(BRIRERELFieldCalculatedElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида Computed
        /// </summary>
        void Visit(BRIRERELFieldComputedElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида Currency
        /// </summary>
        void Visit(BRIRERELFieldCurrencyElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида Decimal
        /// </summary>
        void Visit(BRIRERELFieldDecimalElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида Guid
        /// </summary>
        void Visit(BRIRERELFieldGuidElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида Integer
        /// </summary>
        void Visit(BRIRERELFieldIntegerElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида Number
        /// </summary>
        void Visit(BRIRERELFieldNumberElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида DateTime
        /// </summary>
        void Visit(BRIRERELFieldDateTimeElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида Text
        /// </summary>
        void Visit(BRIRERELFieldTextElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида Note
        /// </summary>
        void Visit(BRIRERELFieldMultiLineTextElement field, object context);

        /// <summary>
        /// Соответствует SPFieldChoice
        /// </summary>
        void Visit(BRIRERELFieldChoiceElement field, object context);

        /// <summary>
        /// Соответствует SPFieldMultiChoice
        /// </summary>
        void Visit(BRIRERELFieldMultiChoiceElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида Lookup, LookupMulti
        /// </summary>
        void Visit(BRIRERELFieldLookupElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида Taxonomy
        /// </summary>
        void Visit(BRIRERELTaxonomyFieldElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида URL
        /// </summary>
        void Visit(BRIRERELFieldUrlElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида User, UserMulti
        /// </summary>
        void Visit(BRIRERELFieldUserElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида BusinessData
        /// </summary>
        void Visit(BRIRERELBusinessDataFieldElement field, object context);

        /// <summary>
        /// Соответствует SPField() вида Custom
        /// </summary>
        void Visit(BRIRERELFieldCustomElement field, object context);

        /// <summary>
        /// Соответствует Web.Field[xxx] | List.Field[xxx]
        /// </summary>
        void Visit(BRIRERELFieldRefElement field, object context);

        /// <summary>
        /// Соответствует значению поля элемента
        /// </summary>
        void Visit(BRIRERELFieldValueElement field, object context);

        /// <summary>
        /// Соответствует SPFolder
        /// </summary>
        void Visit(BRIRERELFolderElement folder, object context);

        /// <summary>
        /// Соответствует SPList
        /// </summary>
        void Visit(BRIRERELListElement list, object context);

        /// <summary>
        /// Соответствует SPView
        /// </summary>
        void Visit(BRIRERELListViewElement view, object context);

        /// <summary>
        /// Соответствует SPContentType
        /// </summary>
        void Visit(BRIRERELContentTypeElement contentType, object context);

        /// <summary>
        /// Соответствует элементу-контейнеру вида Lists/Tasks/2000_1.Item, Lists/Tasks/New.Item
        /// </summary>
        void Visit(BRIRERELListItemElement item, object context);

        /// <summary>
        /// Соответствует SPListItemVersion
        /// </summary>
        void Visit(BRIRERELListItemVersionElement item, object context);

        /// <summary>
        /// Соответствует SPListAttachments
        /// </summary>
        void Visit(BRIRERELAttachmentElement attachment, object context);

        /// <summary>
        /// Соответствует Web.Properties[xxx]
        /// </summary>
        void Visit(BRIRERELPropertyElement item, object context);

        /// <summary>
        /// Соответствует SPSite
        /// </summary>
        void Visit(BRIRERELSiteElement site, object context);

        /// <summary>
        /// Соответствует SPWeb
        /// </summary>
        void Visit(BRIRERELWebElement web, object context);

        /// <summary>
        /// Соответствует SPWeb.RegionalSettings
        /// </summary>
        void Visit(BRIRERELRegionalSettingsElement settings, object context);

        /// <summary>
        /// Соответствует SPWeb.Navigation
        /// </summary>
        void Visit(BRIRERELNavigationElement navigation, object context);

        /// <summary>
        /// Соответствует SPNavigation[xxx].
        /// </summary>
        void Visit(BRIRERELNavigationNodeElement node, object context);

        /// <summary>
        /// Соответствует SPSite.AuditSettings, SPWeb.AuditSettings, SPList.AuditSettings.
        /// </summary>
        void Visit(BRIRERELAuditSettingsElement node, object context);

        /// <summary>
        /// Соответствует SPUser
        /// </summary>
        void Visit(BRIRERELUserElement user, object context);

        /// <summary>
        /// Соответствует SPGroup
        /// </summary>
        void Visit(BRIRERELGroupElement group, object context);

        /// <summary>
        /// Соответствует SPUserIdentifier
        /// </summary>
        void Visit(BRIRERELMemberElement member, object context);

        /// <summary>
        /// Соответствует SPFeature
        /// </summary>
        void Visit(BRIRERELFeatureElement feature, object context);

        /// <summary>
        /// Соответствует SPRoleDefinition
        /// </summary>
        void Visit(BRIRERELRoleDefinitionElement role, object context);

        /// <summary>
        /// Соответствует SPRoleAssignment
        /// </summary>
        void Visit(BRIRERELRoleAssignmentElement role, object context);

        /// <summary>
        /// Соответствует SPWebPart
        /// </summary>
        void Visit(BRIRERELWebPartElement part, object context);

        /// <summary>
        /// Соответствует SPEventReceiverDefinition.
        /// </summary>
        void Visit(BRIRERELEventReceiverDefinitionElement eventReceiverDefinition, object context);

        /// <summary>
        /// Соответствует SPDocumentTemplate.
        /// </summary>
        void Visit(BRIRERELDocumentTemplateElement template, object context);

        /// <summary>
        /// Соответствует строковому элементу.
        /// </summary>
        void Visit(BRIRERELStringElement str, object context);
    }
}

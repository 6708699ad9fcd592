/*
 * Serves as the base for import processors, built as a visitor in which every Visit overload is an
 * empty hook, so a derived processor acts only on the element kinds it overrides and skips the
 * rest. Commit and Rollback are empty by default as well. Derived processors call MapUrl to move
 * source URLs onto the target web application, applying any URL mappings in the import settings,
 * and read Urls to get a snapshot of the URLs processed so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AldaTec.Common;
using AldaTec.ComponentModel;
using AldaTec.Platform.Deployment.Model;

namespace AldaTec.Platform.Deployment;

public partial class BRIRERELImport : BRIRERELDeployment
{
	private abstract partial class DeploymentProcessor : BRIRERELDeployment.DeploymentProcessor, ISPPDeploymentElementVisitor, IElementVisitor
	{
		/// <summary>
		/// This overload and every one below has an empty body, so an element kind with no override
		/// is visited with no effect. The context argument is passed through untouched for
		/// overrides to interpret.
		/// </summary>
		public virtual void Visit(BRIRERELRootElement element, object context)
		{
		}

		public virtual void Visit(BRIRERELDeploymentStatistics statistics, object context)
		{
		}

		public virtual void Visit(BRIRERELFileElement document, object context)
		{
		}

		public virtual void Visit(BRIRERELFileVersionElement version, object context)
		{
		}

		/// <summary>
		/// Each field type has its own overload and there is no shared fallback for fields, so
		/// handling every field means overriding each of these separately.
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

		public virtual void Visit(BRIRERELFieldGuidElement field, object context)
		{
		}

		public virtual void Visit(BRIRERELFieldIntegerElement field, object context)
		{
		}

		public virtual void Visit(BRIRERELFieldNumberElement field, object context)
		{
		}

		public virtual void Visit(BRIRERELFieldDateTimeElement field, object context)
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

		public virtual void Visit(BRIRERELFieldUrlElement field, object context)
		{
		}

		public virtual void Visit(BRIRERELFieldUserElement field, object context)
		{
		}

		public virtual void Visit(BRIRERELBusinessDataFieldElement field, object context)
		{
		}

		public virtual void Visit(BRIRERELTaxonomyFieldElement field, object context)
		{
		}

		public virtual void Visit(BRIRERELFieldCustomElement field, object context)
		{
		}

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

		public virtual void Visit(BRIRERELMemberElement member, object context)
		{
		}

		public virtual void Visit(BRIRERELFeatureElement feature, object context)
		{
		}

		public virtual void Visit(BRIRERELRoleDefinitionElement role, object context)
		{
		}

		public virtual void Visit(BRIRERELRoleAssignmentElement role, object context)
		{
		}

		public virtual void Visit(BRIRERELWebPartElement webpart, object context)
		{
		}

		public virtual void Visit(BRIRERELEventReceiverDefinitionElement eventReceiverDefinition, object context)
		{
		}

		public virtual void Visit(BRIRERELDocumentTemplateElement template, object context)
		{
		}

		public virtual void Visit(BRIRERELStringElement str, object context)
		{
		}

		/// <summary>
		/// Runs the steps deferred until every element has been read.
		/// </summary>
		internal virtual void Commit()
		{
		}

		/// <summary>
		/// Undoes what can be undone after a failed import.
		/// </summary>
		internal virtual void Rollback()
		{
		}

		protected IEnumerable<BRIRERELUrl> Urls
		{
			get
			{
				// ToArray copies the collection, so callers get a snapshot that cannot change the
				// processor's own list and does not change when URLs are added later.
				return _processedUrLs.ToArray();
			}
		}

		protected BRIRERELUrl MapUrl(string url)
		{
			BRIRERELImportSettings importSettings = Settings;
			// The prefix test also matches https URLs. A null url throws a NullReferenceException
			// here.
			if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
			{
				BRIRERELUrl result = new BRIRERELUrl(url);
				// This is a case-insensitive prefix match against the WebApplicationUrl string
				// from the settings.
				if (!url.StartsWith(importSettings.WebApplicationUrl, StringComparison.OrdinalIgnoreCase))
				{
					return result;
				}
				url = result.PathAndQuery;
			}
			string value = url;
			// With no mappings, the path is kept as given and is only combined with the web
			// application URL.
			if (importSettings.HasUrlMappings)
			{
				value = importSettings.UrlMappings.GetTargetUrl(url);
			}
			// Relative input skips the host check above, so it is always combined with the target
			// web application URL.
			return new BRIRERELUrl(Url.Combine(importSettings.WebApplicationUrl, value));
		}
	}

	/// <summary>
	/// The members are declared in the order Initial, Processing, Completed, so their underlying
	/// values are 0, 1 and 2.
	/// </summary>
	private enum ImportStage
	{
		Initial,
		Processing,
		Completed
	}
}

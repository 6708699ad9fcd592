/*
 * Defines the shared base for deployment model elements: a version attribute, a way to find the
 * enclosing manifest, validation and deep copying, all built on the visitor pattern. Subclasses
 * implement the typed Accept, and the sealed untyped Accept forwards to it only for visitors that
 * understand deployment elements. Copy drives a private CopyVisitor that rebuilds the tree from
 * the leaves up. Each freshly built child is passed back to its parent through a one-slot array
 * shared by the whole walk. Validate drives a private ValidationVisitor that walks manifest,
 * sites, webs, lists, items and files and throws on the first rule broken.
 */
using Microsoft.SharePoint;
using AldaTec.ComponentModel;
using System;
using System.Xml.Serialization;

namespace AldaTec.Platform.Deployment.Model
{
	/// <summary>
	/// The base class for all SharePoint deployment elements.
	/// </summary>
	public abstract class BRIRERELDeploymentElement : Element
	{
		/// <summary>
		/// Backing store for ElementVersion, written only through the property setter, which checks
		/// the frozen state first.
		/// </summary>
		private string _elementVersion;

		/// <summary>
		/// Accepts a deployment visitor.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		/// <param name="context">An optional context for the visitor. Use this property for passing data around between elements.</param>
		[NonMutating]
		public abstract void Accept(ISPPDeploymentElementVisitor visitor, object context);

		#region CTRs
		/// <summary>
		/// Constructs an element.
		/// </summary>
		protected BRIRERELDeploymentElement()
			: base()
		{
		}

		/// <summary>
		/// Constructs an element with the given id.
		/// </summary>
		/// <param name="id">The id.</param>
		protected BRIRERELDeploymentElement(Guid id)
			: base(id)
		{
		}

		/// <summary>
		/// Constructs an element with the given parent.
		/// </summary>
		/// <param name="parent">The parent.</param>
		protected BRIRERELDeploymentElement(BRIRERELDeploymentElement parent)
			: base(parent)
		{
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the element version.
		/// </summary>
		/// <value>The element version.</value>
		[XmlAttribute(AttributeName = "ev")]
		public string ElementVersion
		{
			get
			{
				return _elementVersion;
			}
			set
			{
				// FailIfFrozen runs before the assignment, so when it rejects a change on a frozen
				// element the old version stays in place.
				FailIfFrozen();
				_elementVersion = value;
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Finds the manifest that owns this element by walking up the ParentElement chain.
		/// XmlIgnore keeps the XmlSerializer from writing this back-reference when the element is
		/// serialized.
		/// </summary>
		[XmlIgnore]
		[CyclicReference]
		public BRIRERELDeploymentManifest Manifest
		{
			get
			{
				IElement element = this;
				// The walk starts with the element itself, so a manifest returns itself. For
				// example, for a list under a web under a site under a manifest, the loop tests
				// list, web and site, then returns the manifest on the fourth pass.
				do
				{
					BRIRERELDeploymentManifest manifest = element as BRIRERELDeploymentManifest;
					if (manifest != null)
					{
						return manifest;
					}
					element = element.ParentElement;
				}
				while (element != null);
				// Reached when the chain ends without a manifest, for example for an element not
				// attached under any manifest.
				return null;
			}
		}

		#endregion

		#region Overridden methods

		/// <summary>
		/// Places every deployment element in the deployment schema namespace, so subclasses need
		/// not override this.
		/// </summary>
		protected override string GetXmlNamespace()
		{
			return DeploymentModel.SchemaNamespace;
		}

		/// <summary>
		/// Validation stops at the first problem found, since every failure throws an
		/// BRIRERELImportException naming the element at fault.
		/// </summary>
		[NonMutating]
		public sealed override void Validate()
		{
			// A fresh visitor is created on each call. The null context is passed along by the
			// validation visitor but never read.
			this.Accept(new ValidationVisitor(), null);
		}

		/// <summary>
		/// Bridges the generic element visitor to the deployment-specific one. A visitor that does
		/// not implement ISPPDeploymentElementVisitor is ignored silently, with no visit and no
		/// error. Because this is sealed, subclasses implement only the typed overload.
		/// </summary>
		public sealed override void Accept(IElementVisitor visitor, object context)
		{
			ISPPDeploymentElementVisitor deploymentVisitor = visitor as ISPPDeploymentElementVisitor;
			if (deploymentVisitor != null)
			{
				this.Accept(deploymentVisitor, context);
			}
		}

		/// <summary>
		/// Overrides the generic copy so that copies of deployment elements go through the
		/// CopyVisitor below.
		/// </summary>
		[NonMutating]
		public override IElement Copy()
		{
			// Uses default copy options; what they include is decided by
			// BRIRERELDeploymentElementCopyOptions.
			return this.Copy(new BRIRERELDeploymentElementCopyOptions());
		}

		/// <summary>
		/// Deep-copies this element and the children that the options allow. The visitor needs
		/// somewhere to return each rebuilt element, so a one-element array is passed as context.
		/// Each Visit writes its copy into slot 0, and the caller reads it back after Accept
		/// returns.
		/// </summary>
		[NonMutating]
		public IElement Copy(BRIRERELDeploymentElementCopyOptions options)
		{
			if (options == null)
			{
				throw new ArgumentNullException("options");
			}
			// Slot 0 is overwritten many times during the walk. The copy-producing visits write
			// their own copy only after all their children are handled, so the last write comes
			// from the visit for this element.
			BRIRERELDeploymentElement[] result = new BRIRERELDeploymentElement[1];
			this.Accept(new CopyVisitor(options), result);
			return result[0];
		}

		/// <summary>
		/// Rebuilds an element tree node by node. Each Visit constructs a new element from the
		/// source through a constructor that takes the source. It then visits the source's child
		/// collections one item at a time and adds each returned copy to the new element. Some
		/// child kinds are filtered by IncludeElements flags, while others are copied whenever
		/// present.
		/// </summary>
		private class CopyVisitor : ISPPDeploymentElementVisitor, IElementVisitor
		{
			/// <summary>
			/// Options shared by the whole walk. IncludeElements filters child kinds, Mappings
			/// rewrites site and web URLs, and RenewInternalIds gives new ElementIds.
			/// </summary>
			private readonly BRIRERELDeploymentElementCopyOptions _options;

			internal CopyVisitor(BRIRERELDeploymentElementCopyOptions options)
			{
				_options = options;
			}

			/// <summary>
			/// Root elements are copied regardless of IncludeElements; only sites are filtered.
			/// Each child's Accept overwrites result[0], so its copy must be read and added before
			/// the next child is visited.
			/// </summary>
			public void Visit(BRIRERELDeploymentManifest manifest, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELDeploymentManifest reCreate = new BRIRERELDeploymentManifest(manifest);
				if (manifest.HasStatistics)
				{
					// Statistics are assigned from the source instead of being visited, so
					// RefreshInternalId is not applied to them on this path.
					reCreate.Statistics = manifest.Statistics;
				}

				if (manifest.HasRootElements)
				{
					foreach (BRIRERELRootElement rootElement in manifest.RootElements)
					{
						rootElement.Accept(this, result);
						reCreate.RootElements.Add((BRIRERELRootElement)result[0]);
					}
				}

				// Suppose the manifest has two sites. With the Sites flag set, the copy has both
				// sites. Without it, the copy keeps its root elements and statistics but has no
				// sites at all.
				if (manifest.HasSites && IncludeElementType(BRIRERELDeploymentElements.Sites))
				{
					foreach (BRIRERELSiteElement site in manifest.Sites)
					{
						site.Accept(this, result);
						reCreate.Sites.Add((BRIRERELSiteElement)result[0]);
					}
				}
				// Written last, after all children, so the caller reading slot 0 gets the manifest
				// copy and not the copy of the last child.
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELRootElement element, object context)
			{
				BRIRERELDeploymentElement[] contextArray = (BRIRERELDeploymentElement[])context;
				BRIRERELRootElement reCreate = new BRIRERELRootElement(element);
				contextArray[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELDeploymentStatistics statistics, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELDeploymentStatistics reCreate = new BRIRERELDeploymentStatistics(null, statistics);
				result[0] = RefreshInternalId(reCreate);
			}

			/// <summary>
			/// When mappings are set, the copy's Url becomes the target URL mapped from the
			/// source's ServerUrl. Otherwise Url is whatever the constructor set.
			/// </summary>
			public void Visit(BRIRERELSiteElement site, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELSiteElement reCreate = new BRIRERELSiteElement(site);
				if (_options.HasMappings)
				{
					reCreate.Url = _options.Mappings.GetTargetUrl(site.ServerUrl);
				}

				// Each site child kind has its own flag. For example, SiteFeatures can be excluded
				// while SiteUsers, SiteGroups and Webs are kept.
				if (site.HasFeatures && IncludeElementType(BRIRERELDeploymentElements.SiteFeatures))
				{
					foreach (BRIRERELFeatureElement feature in site.Features)
					{
						feature.Accept(this, result);
						reCreate.Features.Add((BRIRERELFeatureElement)result[0]);
					}
				}

				if (site.HasUsers && IncludeElementType(BRIRERELDeploymentElements.SiteUsers))
				{
					foreach (BRIRERELUserElement user in site.Users)
					{
						user.Accept(this, result);
						reCreate.Users.Add((BRIRERELUserElement)result[0]);
					}
				}

				if (site.HasGroups && IncludeElementType(BRIRERELDeploymentElements.SiteGroups))
				{
					foreach (BRIRERELGroupElement group in site.Groups)
					{
						group.Accept(this, result);
						reCreate.Groups.Add((BRIRERELGroupElement)result[0]);
					}
				}

				if (site.HasWebs && IncludeElementType(BRIRERELDeploymentElements.Webs))
				{
					foreach (BRIRERELWebElement web in site.Webs)
					{
						web.Accept(this, result);
						reCreate.Webs.Add((BRIRERELWebElement)result[0]);
					}
				}

				// Audit settings are a single element, not a collection, so the copy is assigned
				// instead of added. The SiteSettings flag governs them.
				if (site.AuditSettings != null && IncludeElementType(BRIRERELDeploymentElements.SiteSettings))
				{
					site.AuditSettings.Accept(this, result);
					reCreate.AuditSettings = (BRIRERELAuditSettingsElement)result[0];
				}
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFeatureElement feature, object context)
			{
				BRIRERELDeploymentElement[] contextArray = (BRIRERELDeploymentElement[])context;
				BRIRERELFeatureElement reCreate = new BRIRERELFeatureElement(feature);
				contextArray[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELUserElement user, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELUserElement reCreate = new BRIRERELUserElement(user);
				result[0] = RefreshInternalId(reCreate);
			}

			/// <summary>
			/// Group members are copied along with their group; no flag filters them.
			/// </summary>
			public void Visit(BRIRERELGroupElement group, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELGroupElement reCreate = new BRIRERELGroupElement(group);
				if (group.HasMembers)
				{
					foreach (BRIRERELMemberElement member in group.Members)
					{
						member.Accept(this, result);
						reCreate.Members.Add((BRIRERELMemberElement)result[0]);
					}
				}
				result[0] = RefreshInternalId(reCreate);
			}

			/// <summary>
			/// A web copies up to eleven kinds of children. Regional settings and navigation are
			/// copied whenever present, while each of the others depends on an IncludeElements
			/// flag.
			/// </summary>
			public void Visit(BRIRERELWebElement web, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELWebElement reCreate = new BRIRERELWebElement(web);
				// Same URL remapping as for sites, taken from the web's own ServerUrl.
				if (_options.HasMappings)
				{
					reCreate.Url = _options.Mappings.GetTargetUrl(web.ServerUrl);
				}

				if (web.HasProperties && IncludeElementType(BRIRERELDeploymentElements.WebProperties))
				{
					foreach (BRIRERELPropertyElement prop in web.Properties)
					{
						prop.Accept(this, result);
						reCreate.Properties.Add((BRIRERELPropertyElement)result[0]);
					}
				}

				if (web.HasContentTypes && IncludeElementType(BRIRERELDeploymentElements.SiteContentTypes))
				{
					foreach (BRIRERELContentTypeElement contentType in web.ContentTypes)
					{
						contentType.Accept(this, result);
						reCreate.ContentTypes.Add((BRIRERELContentTypeElement)result[0]);
					}
				}

				if (web.HasFeatures && IncludeElementType(BRIRERELDeploymentElements.WebFeatures))
				{
					foreach (BRIRERELFeatureElement feature in web.Features)
					{
						feature.Accept(this, result);
						reCreate.Features.Add((BRIRERELFeatureElement)result[0]);
					}
				}

				if (web.HasFields && IncludeElementType(BRIRERELDeploymentElements.SiteColumns))
				{
					foreach (BRIRERELFieldElement field in web.Fields)
					{
						field.Accept(this, result);
						reCreate.Fields.Add((BRIRERELFieldElement)result[0]);
					}
				}

				if (web.HasRegionalSettings)
				{
					web.RegionalSettings.Accept(this, result);
					reCreate.RegionalSettings = (BRIRERELRegionalSettingsElement)result[0];
				}

				if (web.HasNavigation)
				{
					web.Navigation.Accept(this, result);
					reCreate.Navigation = (BRIRERELNavigationElement)result[0];
				}

				// Role definitions and role assignments are both governed by WebRoleAssignments,
				// so clearing that flag drops both.
				if (web.HasRoleDefinitions && IncludeElementType(BRIRERELDeploymentElements.WebRoleAssignments))
				{
					foreach (BRIRERELRoleDefinitionElement role in web.RoleDefinitions)
					{
						role.Accept(this, result);
						reCreate.RoleDefinitions.Add((BRIRERELRoleDefinitionElement)result[0]);
					}
				}

				if (web.HasRoleAssignments && IncludeElementType(BRIRERELDeploymentElements.WebRoleAssignments))
				{
					foreach (BRIRERELRoleAssignmentElement role in web.RoleAssignments)
					{
						role.Accept(this, result);
						reCreate.RoleAssignments.Add((BRIRERELRoleAssignmentElement)result[0]);
					}
				}

				// Lists and Files are separate flags, so a copy can keep the lists but drop the
				// web's files, or the reverse.
				if (web.HasLists && IncludeElementType(BRIRERELDeploymentElements.Lists))
				{
					foreach (BRIRERELListElement list in web.Lists)
					{
						list.Accept(this, result);
						reCreate.Lists.Add((BRIRERELListElement)result[0]);
					}
				}

				if (web.HasFolders && IncludeElementType(BRIRERELDeploymentElements.Folders))
				{
					foreach (BRIRERELFolderElement folder in web.Folders)
					{
						folder.Accept(this, result);
						reCreate.Folders.Add((BRIRERELFolderElement)result[0]);
					}
				}

				if (web.HasFiles && IncludeElementType(BRIRERELDeploymentElements.Files))
				{
					foreach (BRIRERELFileElement file in web.Files)
					{
						file.Accept(this, result);
						reCreate.Files.Add((BRIRERELFileElement)result[0]);
					}
				}
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELContentTypeElement contentType, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELContentTypeElement reCreate = new BRIRERELContentTypeElement(contentType);
				// Field references are copied with their content type whenever present; no flag
				// filters them.
				if (contentType.HasFieldRefs)
				{
					foreach (BRIRERELFieldRefElement fieldRef in contentType.FieldRefs)
					{
						fieldRef.Accept(this, result);
						reCreate.FieldRefs.Add((BRIRERELFieldRefElement)result[0]);
					}
				}
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldRefElement field, object context)
			{
				BRIRERELDeploymentElement[] contextArray = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldRefElement reCreate = new BRIRERELFieldRefElement(field);
				contextArray[0] = RefreshInternalId(reCreate);
			}

			/// <summary>
			/// Each field kind has its own Visit, so the copy is rebuilt with the same concrete
			/// type as the source. These leaf kinds have no children; each only gets its id
			/// refreshed.
			/// </summary>
			public void Visit(BRIRERELFieldBooleanElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldBooleanElement reCreate = new BRIRERELFieldBooleanElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldCalculatedElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldCalculatedElement reCreate = new BRIRERELFieldCalculatedElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldChoiceElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldChoiceElement reCreate = new BRIRERELFieldChoiceElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldComputedElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldComputedElement reCreate = new BRIRERELFieldComputedElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldCurrencyElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldCurrencyElement reCreate = new BRIRERELFieldCurrencyElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldDecimalElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldDecimalElement reCreate = new BRIRERELFieldDecimalElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldGuidElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldGuidElement reCreate = new BRIRERELFieldGuidElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldIntegerElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldIntegerElement reCreate = new BRIRERELFieldIntegerElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldNumberElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldNumberElement reCreate = new BRIRERELFieldNumberElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldDateTimeElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldDateTimeElement reCreate = new BRIRERELFieldDateTimeElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldTextElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldTextElement reCreate = new BRIRERELFieldTextElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldMultiLineTextElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldMultiLineTextElement reCreate = new BRIRERELFieldMultiLineTextElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldMultiChoiceElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldMultiChoiceElement reCreate = new BRIRERELFieldMultiChoiceElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldLookupElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldLookupElement reCreate = new BRIRERELFieldLookupElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldUrlElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldUrlElement reCreate = new BRIRERELFieldUrlElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldUserElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldUserElement reCreate = new BRIRERELFieldUserElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELBusinessDataFieldElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELBusinessDataFieldElement reCreate = new BRIRERELBusinessDataFieldElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELTaxonomyFieldElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELTaxonomyFieldElement reCreate = new BRIRERELTaxonomyFieldElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldCustomElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldCustomElement reCreate = new BRIRERELFieldCustomElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFieldValueElement field, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFieldValueElement reCreate = new BRIRERELFieldValueElement(field);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFileElement file, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFileElement reCreate = new BRIRERELFileElement(file);
				// Versions and web parts of a file are copied without any IncludeElements check.
				// They are left out only when the file itself is.
				if (file.HasVersions)
				{
					foreach (BRIRERELFileVersionElement version in file.Versions)
					{
						version.Accept(this, result);
						reCreate.Versions.Add((BRIRERELFileVersionElement)result[0]);
					}
				}

				if (file.HasWebParts)
				{
					foreach (BRIRERELWebPartElement part in file.WebParts)
					{
						part.Accept(this, result);
						reCreate.WebParts.Add((BRIRERELWebPartElement)result[0]);
					}
				}
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFileVersionElement version, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFileVersionElement reCreate = new BRIRERELFileVersionElement(version);
				// Web parts can belong to a version as well as to the file, and the two sets are
				// copied separately.
				if (version.HasWebParts)
				{
					foreach (BRIRERELWebPartElement part in version.WebParts)
					{
						part.Accept(this, result);
						reCreate.WebParts.Add((BRIRERELWebPartElement)result[0]);
					}
				}

				if (version.HasProperties)
				{
					foreach (BRIRERELPropertyElement prop in version.Properties)
					{
						prop.Accept(this, result);
						reCreate.Properties.Add((BRIRERELPropertyElement)result[0]);
					}
				}
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELFolderElement folder, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELFolderElement reCreate = new BRIRERELFolderElement(folder);
				if (folder.HasProperties)
				{
					foreach (BRIRERELPropertyElement prop in folder.Properties)
					{
						prop.Accept(this, result);
						reCreate.Properties.Add((BRIRERELPropertyElement)result[0]);
					}
				}
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELListElement list, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELListElement reCreate = new BRIRERELListElement(list);
				// Role assignments, content types and items each depend on their own flag. Fields,
				// views, properties and event receivers are copied whenever present.
				if (list.HasRoleAssignments && IncludeElementType(BRIRERELDeploymentElements.ListRoleAssignments))
				{
					foreach (BRIRERELRoleAssignmentElement role in list.RoleAssignments)
					{
						role.Accept(this, result);
						reCreate.RoleAssignments.Add((BRIRERELRoleAssignmentElement)result[0]);
					}
				}

				if (list.HasFields)
				{
					foreach (BRIRERELFieldElement field in list.Fields)
					{
						field.Accept(this, result);
						reCreate.Fields.Add((BRIRERELFieldElement)result[0]);
					}
				}

				if (list.HasViews)
				{
					foreach (BRIRERELListViewElement view in list.Views)
					{
						view.Accept(this, result);
						reCreate.Views.Add((BRIRERELListViewElement)result[0]);
					}
				}

				if (list.HasContentTypes && IncludeElementType(BRIRERELDeploymentElements.ListContentTypes))
				{
					foreach (BRIRERELContentTypeElement contentType in list.ContentTypes)
					{
						contentType.Accept(this, result);
						reCreate.ContentTypes.Add((BRIRERELContentTypeElement)result[0]);
					}
				}

				if (list.HasItems && IncludeElementType(BRIRERELDeploymentElements.ListItems))
				{
					foreach (BRIRERELListItemElement item in list.Items)
					{
						item.Accept(this, result);
						reCreate.Items.Add((BRIRERELListItemElement)result[0]);
					}
				}

				if (list.HasProperties)
				{
					foreach (BRIRERELPropertyElement prop in list.Properties)
					{
						prop.Accept(this, result);
						reCreate.Properties.Add((BRIRERELPropertyElement)result[0]);
					}
				}

				if (list.HasEventReceivers)
				{
					foreach (BRIRERELEventReceiverDefinitionElement receiver in list.EventReceivers)
					{
						receiver.Accept(this, result);
						reCreate.EventReceivers.Add((BRIRERELEventReceiverDefinitionElement)result[0]);
					}
				}
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELListItemElement item, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELListItemElement reCreate = new BRIRERELListItemElement(item);
				// Role assignments and attachments follow their flags. Versions and properties are
				// copied whenever present.
				if (item.HasRoleAssignments && IncludeElementType(BRIRERELDeploymentElements.ListItemRoleAssignments))
				{
					foreach (BRIRERELRoleAssignmentElement role in item.RoleAssignments)
					{
						role.Accept(this, result);
						reCreate.RoleAssignments.Add((BRIRERELRoleAssignmentElement)result[0]);
					}
				}

				if (item.HasAttachments && IncludeElementType(BRIRERELDeploymentElements.ListItemAttachments))
				{
					foreach (BRIRERELAttachmentElement attachment in item.Attachments)
					{
						attachment.Accept(this, result);
						reCreate.Attachments.Add((BRIRERELAttachmentElement)result[0]);
					}
				}

				if (item.HasVersions)
				{
					foreach (BRIRERELListItemVersionElement version in item.Versions)
					{
						version.Accept(this, result);
						reCreate.Versions.Add((BRIRERELListItemVersionElement)result[0]);
					}
				}

				if (item.HasProperties)
				{
					foreach (BRIRERELPropertyElement prop in item.Properties)
					{
						prop.Accept(this, result);
						reCreate.Properties.Add((BRIRERELPropertyElement)result[0]);
					}
				}
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELListViewElement view, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELListViewElement reCreate = new BRIRERELListViewElement(view);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELEventReceiverDefinitionElement eventReceiverDefinition, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELEventReceiverDefinitionElement reCreate = new BRIRERELEventReceiverDefinitionElement(eventReceiverDefinition);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELListItemVersionElement version, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELListItemVersionElement reCreate = new BRIRERELListItemVersionElement(version);
				// Each field value in a version goes through the field value Visit, so it is
				// rebuilt and gets its id refreshed like any other element.
				if (version.HasFields)
				{
					foreach (BRIRERELFieldValueElement field in version.Fields)
					{
						field.Accept(this, result);
						reCreate.Fields.Add((BRIRERELFieldValueElement)result[0]);
					}
				}
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELAttachmentElement attachment, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELAttachmentElement reCreate = new BRIRERELAttachmentElement(attachment);
				if (attachment.HasProperties)
				{
					foreach (BRIRERELPropertyElement prop in attachment.Properties)
					{
						prop.Accept(this, result);
						reCreate.Properties.Add((BRIRERELPropertyElement)result[0]);
					}
				}
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELPropertyElement property, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELPropertyElement reCreate = new BRIRERELPropertyElement(property);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELRegionalSettingsElement settings, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELRegionalSettingsElement reCreate = new BRIRERELRegionalSettingsElement(settings);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELAuditSettingsElement settings, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELAuditSettingsElement reCreate = new BRIRERELAuditSettingsElement(null, settings);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELNavigationElement navigation, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELNavigationElement reCreate = new BRIRERELNavigationElement(navigation);
				// Top and quick launch nodes are copied into separate collections, so the two
				// menus stay apart in the copy.
				if (navigation.HasTopNavigationNodes)
				{
					foreach (BRIRERELNavigationNodeElement node in navigation.TopNavigationNodes)
					{
						node.Accept(this, result);
						reCreate.TopNavigationNodes.Add((BRIRERELNavigationNodeElement)result[0]);
					}
				}

				if (navigation.HasQuickLaunchNodes)
				{
					foreach (BRIRERELNavigationNodeElement node in navigation.QuickLaunchNodes)
					{
						node.Accept(this, result);
						reCreate.QuickLaunchNodes.Add((BRIRERELNavigationNodeElement)result[0]);
					}
				}
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELNavigationNodeElement node, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELNavigationNodeElement reCreate = new BRIRERELNavigationNodeElement(node);
				if (node.HasProperties)
				{
					foreach (BRIRERELPropertyElement prop in node.Properties)
					{
						prop.Accept(this, result);
						reCreate.Properties.Add((BRIRERELPropertyElement)result[0]);
					}
				}

				// Nodes recurse through ChildNodes, so a nested menu is copied to any depth. Each
				// level reads slot 0 back right after each child returns.
				if (node.HasChildNodes)
				{
					foreach (BRIRERELNavigationNodeElement childNode in node.ChildNodes)
					{
						childNode.Accept(this, result);
						reCreate.ChildNodes.Add((BRIRERELNavigationNodeElement)result[0]);
					}
				}
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELMemberElement member, object context)
			{
				BRIRERELDeploymentElement[] contextArray = (BRIRERELDeploymentElement[])context;
				BRIRERELMemberElement reCreate = new BRIRERELMemberElement(member);
				contextArray[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELRoleDefinitionElement role, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELRoleDefinitionElement reCreate = new BRIRERELRoleDefinitionElement(role);
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELRoleAssignmentElement role, object context)
			{
				BRIRERELDeploymentElement[] result = (BRIRERELDeploymentElement[])context;
				BRIRERELRoleAssignmentElement reCreate = new BRIRERELRoleAssignmentElement(role);
				// Bound role definitions are rebuilt here as new objects. They are separate from
				// the copies made for the web's own RoleDefinitions collection.
				if (role.HasRoleDefinitionBindings)
				{
					foreach (BRIRERELRoleDefinitionElement rd in role.RoleDefinitionBindings)
					{
						rd.Accept(this, result);
						reCreate.RoleDefinitionBindings.Add((BRIRERELRoleDefinitionElement)result[0]);
					}
				}
				result[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELWebPartElement part, object context)
			{
				BRIRERELDeploymentElement[] contextArray = (BRIRERELDeploymentElement[])context;
				BRIRERELWebPartElement reCreate = new BRIRERELWebPartElement(part);
				contextArray[0] = RefreshInternalId(reCreate);
			}

			public void Visit(BRIRERELDocumentTemplateElement template, object context)
			{
			}

			public void Visit(BRIRERELStringElement str, object context)
			{
				BRIRERELDeploymentElement[] contextArray = (BRIRERELDeploymentElement[])context;
				BRIRERELStringElement reCreate = new BRIRERELStringElement(str);
				contextArray[0] = RefreshInternalId(reCreate);
			}

			/// <summary>
			/// Tests the flag with a bitwise AND. With IncludeElements = Sites | Webs, checking
			/// Webs gives a non-zero result and returns true, while checking Lists gives 0 and
			/// returns false.
			/// </summary>
			private bool IncludeElementType(BRIRERELDeploymentElements element)
			{
				return (_options.IncludeElements & element) > 0;
			}

			/// <summary>
			/// When RenewInternalIds is set, each rebuilt element gets a new random ElementId, so
			/// its id differs from its source's. Otherwise the id the constructor gave it is kept.
			/// </summary>
			private BRIRERELDeploymentElement RefreshInternalId(BRIRERELDeploymentElement element)
			{
				if (_options.RenewInternalIds)
				{
					element.ElementId = Guid.NewGuid();
				}
				return element;
			}
		}

		/// <summary>
		/// Walks only the element kinds that carry rules: sites, webs, lists, list items and files.
		/// Other kinds get the adapter's behaviour. Sites, webs and lists are checked before their
		/// children are visited, so a broken parent is reported before anything below it.
		/// </summary>
		private class ValidationVisitor : BRIRERELDeploymentElementVisitorAdapter
		{
			public ValidationVisitor()
			{
			}

			public override void Visit(BRIRERELDeploymentManifest manifest, object context)
			{
				// The manifest has no rules of its own. It only passes the visitor on to its site
				// collection; root elements and statistics are not visited.
				if (manifest.HasSites)
				{
					manifest.Sites.Accept(this, context);
				}
			}

			public override void Visit(BRIRERELSiteElement site, object context)
			{
				Validate(site);
				if (site.HasWebs)
				{
					site.Webs.Accept(this, context);
				}
			}

			public override void Visit(BRIRERELWebElement web, object context)
			{
				Validate(web);
				// Lists are visited before files, so a broken list ends the walk before any file
				// of the same web is checked.
				if (web.HasLists)
				{
					web.Lists.Accept(this, context);
				}

				if (web.HasFiles)
				{
					web.Files.Accept(this, context);
				}
			}

			public override void Visit(BRIRERELListElement list, object context)
			{
				Validate(list);
				if (list.HasItems)
				{
					list.Items.Accept(this, context);
				}
			}

			public override void Visit(BRIRERELFileElement file, object context)
			{
				#region Check if there's any file versions attached to the file
				// A file needs at least one version. A file bound to a list through a non-empty
				// ListId must also have its list item, while an empty ListId skips that check.
				if (!file.HasVersions)
				{
					string errorMessage = String.Format("Missing at least one version for the file '{0}'", file.ServerUrl);
					FailValidation(file, errorMessage);
				}
				#endregion

				#region Validate file's list/item bindings
				if (!String.IsNullOrEmpty(file.ListId) && file.Item == null)
				{
					string errorMessage = String.Format("Missing related list item for the file '{0}'", file.ServerUrl);
					FailValidation(file, errorMessage);
				}
				#endregion

				// Reached only when versions exist, since the first check throws otherwise. The
				// version Visit is empty, so walking the versions checks nothing further.
				file.Versions.Accept(this, context);
			}

			public override void Visit(BRIRERELFileVersionElement version, object context)
			{
			}

			public override void Visit(BRIRERELListItemElement item, object context)
			{
				#region Check if there's any item versions for this item
				// Items are checked only for having versions; their attachments, versions and
				// properties are not walked.
				if(!item.HasVersions)
				{
					string errorMessage = String.Format("Missing at least one version for the item '{0}'", item.ServerUrl);
					FailValidation(item, errorMessage);
				}
				#endregion
			}

			private void Validate(BRIRERELSiteElement site)
			{
				// A null or empty ServerUrl fails and is reported as a missing url.
				if (String.IsNullOrEmpty(site.ServerUrl))
				{
					FailMissingValue(site, "url");
				}
			}
			
			private void Validate(BRIRERELWebElement web)
			{
				if (String.IsNullOrEmpty(web.ServerUrl))
				{
					FailMissingValue(web, "url");
				}

				// Language must be positive, so a web with Language 0 fails as a missing language.
				// Url is checked first, so a web missing url, language and template reports only
				// url.
				if (web.Language <= 0)
				{
					FailMissingValue(web, "language");
				}

				if (String.IsNullOrEmpty(web.Template))
				{
					FailMissingValue(web, "template");
				}
			}

			private void Validate(BRIRERELListElement list)
			{
				// Checks run in the order url, Title, base type, base template, then minor
				// versions. Only the first one broken is reported.
				if (String.IsNullOrEmpty(list.Url))
				{
					FailMissingValue(list, "url");
				}

				if (String.IsNullOrEmpty(list.Title))
				{
					FailMissingValue(list, "Title");
				}

				// Accepts 0 through 5 inclusive. For example, BaseTypeId 6 or -1 fails with the
				// range message naming the list's ServerUrl.
				if (list.BaseTypeId < 0 || list.BaseTypeId > 5)
				{
					string message = String.Format("Invalid base type {0} on list {1}. Legal range is 0-5", list.BaseTypeId, list.ServerUrl);
					FailValidation(list, message);
				}

				// Zero is accepted; only negative template ids fail.
				if (list.BaseTemplateId < 0)
				{
					string message = String.Format("Invalid base template {0} on list {1}", list.BaseTemplateId, list.ServerUrl);
					FailValidation(list, message);
				}

				// Minor versions are allowed only when the base type equals
				// SPBaseType.DocumentLibrary, compared through its integer value.
				if (list.EnableMinorVersions && list.BaseTypeId != (int)SPBaseType.DocumentLibrary)
				{
					string message = String.Format("Minor versioning is not supported for the list {0}. Only document libraries can support minor versioning.", list.ServerUrl);
					FailValidation(list, message);
				}
			}

			/// <summary>
			/// Builds the message from the parameter name and throws, carrying the offending
			/// element in the exception.
			/// </summary>
			private void FailMissingValue(BRIRERELDeploymentElement element, string parameter)
			{
				string error = "Import validation error! " + "Missing value for the parameter: " + parameter;
				throw new BRIRERELImportException(element, error);
			}

			private void FailValidation(BRIRERELDeploymentElement element, string errorMessage)
			{
				// Uses the same prefix as FailMissingValue, so every validation error message
				// starts the same way.
				throw new BRIRERELImportException(element, "Import validation error! " + errorMessage);
			}
		}

		#endregion
	}
}

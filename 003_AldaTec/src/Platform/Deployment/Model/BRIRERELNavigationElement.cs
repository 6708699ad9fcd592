using System;
using System.Xml.Serialization;
using Microsoft.SharePoint.Navigation;
using SPO = Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
	/// <summary>
	/// Represents the metadata Navigation element from the WSS 4.0 schema.
	/// <para>This class represents the site metadata navigation of a site.</para>
	/// </summary>
	[Serializable]
	[XmlRoot("Navigation", Namespace = DeploymentModel.SchemaNamespace, IsNullable = false)]
	public class BRIRERELNavigationElement : BRIRERELDeploymentElement
	{
		private Boolean _useShared = false;
		private BRIRERELNavigationNodeElementCollection _topNavigationNodes = null;
		private BRIRERELNavigationNodeElementCollection _quickLaunchNodes = null;

		public BRIRERELNavigationElement()
			: base()
		{
		}

		/// <summary>
		/// Copies the flag and the nodes of the source into a new element owned by parentWeb; empty
		/// node collections stay null.
		/// </summary>
		public BRIRERELNavigationElement(BRIRERELWebElement parentWeb, BRIRERELNavigationElement source)
			: base(parentWeb)
		{
			if (source != null)
			{
				this._useShared = source._useShared;

				// clone top navigation
				if (source.HasTopNavigationNodes)
				{
					this._topNavigationNodes = new BRIRERELNavigationNodeElementCollection(this);
					this._topNavigationNodes.AddRange(source._topNavigationNodes);
				}

				// clone quick launch
				if (source.HasQuickLaunchNodes)
				{
					this._quickLaunchNodes = new BRIRERELNavigationNodeElementCollection(this);
					this._quickLaunchNodes.AddRange(source._quickLaunchNodes);
				}
			}
		}

		/// <exclude/>
		internal BRIRERELNavigationElement(BRIRERELNavigationElement source)
			: base(source.ElementId)
		{
			this._useShared = source._useShared;
		}

		/// <exclude/>
		internal BRIRERELNavigationElement(SPNavigation source)
		{
			this._useShared = source.UseShared;
		}

		[XmlIgnore]
		new public BRIRERELWebElement ParentWeb
		{
			get
			{
				return (BRIRERELWebElement)this.ParentElement;
			}
		}

		/// <summary>
		/// Specifies whether sites subordinate to the current site inherit navigation from their immediate parent site.
		/// </summary>
		[XmlAttribute("useShared")]
		public Boolean UseShared
		{
			get
			{
				return this._useShared;
			}
			set
			{
				this.FailIfFrozen();

				this._useShared = value;
			}
		}

		/// <summary>
		/// Represents the subsites that are displayed on the top navigation bar for the site.
		/// </summary>
		[XmlArray(ElementName="TopNavigationNodes")]
		[XmlArrayItem(ElementName="TopNavigationNode")]
		public BRIRERELNavigationNodeElementCollection TopNavigationNodes
		{
			get
			{
				// Created lazily; after freezing, this returns null when there were no nodes.
				if ((this._topNavigationNodes == null) && (!this.IsFrozen))
				{
					this._topNavigationNodes = new BRIRERELNavigationNodeElementCollection(this);
				}

				return this._topNavigationNodes;
			}
		}

		/// <summary>
		/// Represents the list of links in the quick launch navigation (see the Glossary for more
		/// information about quick launch).
		/// </summary>
		[XmlArray(ElementName="QuickLaunchNodes")]
		[XmlArrayItem(ElementName="QuickLaunchNode")]
		public BRIRERELNavigationNodeElementCollection QuickLaunchNodes
		{
			get
			{
				if ((this._quickLaunchNodes == null) && (!IsFrozen))
				{
					this._quickLaunchNodes = new BRIRERELNavigationNodeElementCollection(this);
				}

				return this._quickLaunchNodes;
			}
		}

		[XmlIgnore]
		public Boolean HasTopNavigationNodes
		{
			get
			{
				return ((this._topNavigationNodes != null) && (this._topNavigationNodes.Count > 0));
			}
		}

		[XmlIgnore]
		public Boolean HasQuickLaunchNodes
		{
			get
			{
				return ((this._quickLaunchNodes != null) && (this._quickLaunchNodes.Count > 0));
			}
		}

		/// <summary>
		/// Empty collections are set to null, so a frozen element serializes without empty
		/// TopNavigationNodes or QuickLaunchNodes arrays.
		/// </summary>
		protected override void OnFreeze()
		{
			if (this.HasTopNavigationNodes)
			{
				this._topNavigationNodes.Freeze();
			}
			else
			{
				this._topNavigationNodes = null;
			}

			if (this.HasQuickLaunchNodes)
			{
				this._quickLaunchNodes.Freeze();
			}
			else
			{
				this._quickLaunchNodes = null;
			}
		}

		public override void Accept(ISPPDeploymentElementVisitor visitor, Object context)
		{
			visitor.Visit(this, context);
		}
	}
}

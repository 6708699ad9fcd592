using System;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.SharePoint.Navigation;

#pragma warning disable 3008

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Represents a navigation node.
    /// </summary>
    [Serializable]
    [
        XmlRoot("NavigationNode", Namespace = DeploymentModel.SchemaNamespace, IsNullable = false)
    ]
	public class BRIRERELNavigationNodeElement : BRIRERELDeploymentElement
	{
		private int _id;
		private string _url;
		private string _title;
		private bool _visible;
		private bool _external;
		private DateTime _lastModified;
		private BRIRERELPropertyElementCollection _properties;
		private BRIRERELNavigationNodeElementCollection _childNodes;

		/// <summary>
		/// Initializes a new instance of the <see cref="BRIRERELNavigationNodeElement"/> class.
		/// </summary>
		public BRIRERELNavigationNodeElement()
		{
		}

		/// <summary>
		///	Initializes a new instance of the <see cref="BRIRERELNavigationNodeElement"/> class from a given <see cref="BRIRERELNavigationNodeElement"/>.
		/// </summary>
		/// <param name="source"></param>
		internal BRIRERELNavigationNodeElement( BRIRERELNavigationNodeElement source )
		{
			// Only scalar fields are copied. Properties and ChildNodes start empty and are created
			// on first access while unfrozen.
			this._id = source._id;
			this._visible = source._visible;
			this._external = source._external;
			this._lastModified = source._lastModified;
			this._title = source._title;
			this._url = source._url;
		}

		/// <summary>
		///	Initializes a new instance of the <see cref="BRIRERELNavigationNodeElement"/> class from a given <see cref="SPNavigationNode"/>.
		/// </summary>
		/// <param name="source"></param>
		internal BRIRERELNavigationNodeElement( SPNavigationNode source )
		{
			// The node's integer Id goes into IntId, which is written as the iid attribute and
			// kept apart from the base element id.
			this._id = source.Id;
			this._visible = source.IsVisible;
			this._external = source.IsExternal;
			this._lastModified = source.LastModified;
			this._title = source.Title;
			this._url = source.Url;
		}

	   #region Properties
        /// <summary>
        /// Gets or sets the internal identifier.
        /// </summary>        
        [XmlAttribute(AttributeName = "iid")]
		public int IntId
		{
			get
			{
				return this._id;
			}
			set
			{
				this.FailIfFrozen();
				this._id = value;
			}
		}

        /// <summary>
        /// Gets or sets a value indicating whether the node is visible.
        /// </summary>       
        [XmlAttribute(AttributeName = "visible")]
		public bool Visible
		{
			get
			{
				return this._visible;
			}
			set
			{
				this.FailIfFrozen();
				this._visible = value;
			}
		}

        /// <summary>
        /// Gets or sets a value indicating whether the node is external.
        /// </summary>      
        [XmlAttribute(AttributeName="external")]
		public bool External
		{
			get
			{
				return this._external;
			}
			set
			{
				this.FailIfFrozen();
				this._external = value;
			}
		}

        /// <summary>
        /// Gets or sets the date of last modification.
        /// </summary>   
        [XmlAttribute(DataType="dateTime", AttributeName="modified")]
		public DateTime LastModified
		{
			get
			{
				return this._lastModified;
			}
			set
			{
				this.FailIfFrozen();
				this._lastModified = value;
			}
		}
        /// <summary>
        /// Gets or sets the url.
        /// </summary>
        [XmlAttribute(AttributeName = "url")]		
		public string Url
		{
			get
			{
				return this._url;
			}
			set
			{
				this.FailIfFrozen();
				this._url = value;
			}
		}

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        [XmlElement(ElementName = "Title")]
		public string Title
		{
			get
			{
				return this._title;
			}
			set
			{
				this.FailIfFrozen();
				this._title = value;
			}
		}

        /// <summary>
        /// Gets the list of Navigation Node's properties.
        /// </summary>
        [XmlArray(ElementName = "Properties"), XmlArrayItem(ElementName = "Property")]
		public BRIRERELPropertyElementCollection Properties
		{
			get
			{
				// Creation on first read lets XmlSerializer add items through this get-only
				// property. After freezing, a node with no properties returns null.
				if ( this._properties == null && !this.IsFrozen )
				{
					this._properties = new BRIRERELPropertyElementCollection( this );
				}
				return this._properties;
			}
		}

        /// <summary>
        /// Gets the collection of Navigation Node's child nodes.
        /// </summary>
        [XmlArray(ElementName = "ChildNodes"), XmlArrayItem(ElementName = "ChildNode")]
		public BRIRERELNavigationNodeElementCollection ChildNodes
		{
			get
			{
				if ( this._childNodes == null && !this.IsFrozen )
				{
					this._childNodes = new BRIRERELNavigationNodeElementCollection( this );
				}
				return this._childNodes;
			}
		}
        #endregion

        #region Methods
		#region Public Methods

		[XmlIgnore]
		public bool HasProperties
		{
			get
			{
				// Reads the field directly so that checking never creates the collection.
				return this._properties != null && this._properties.Count > 0;
			}
		}

		[XmlIgnore]
		public bool HasChildNodes
		{
			get
			{
				return this._childNodes != null && this._childNodes.Count > 0;
			}
		}
        #endregion Public Members	
    
		#region Protected Members

		protected override void OnFreeze()
		{
			if ( this.HasChildNodes )
			{
				this._childNodes.Freeze();
			}
			else
			{
				// An empty or never-created child collection is dropped at freeze. The ChildNodes
				// getter then returns null, so callers test HasChildNodes first.
				this._childNodes = null;
			}
		}

		/// <summary>
		/// Calls the visitor overload for this concrete type.
		/// </summary>
		public override void Accept( ISPPDeploymentElementVisitor visitor, object context )
		{
			visitor.Visit( this, context );
		}
		#endregion Protected Members
        #endregion
	}
}

#pragma warning restore 3008

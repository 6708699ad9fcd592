/*
 * Models one list view as an XML ListView element, filled by the XML serializer through its
 * properties, copied from another view element, or read from a SharePoint SPView. The view-field
 * names sit in a string collection owned by this element. Every property setter except Id calls
 * FailIfFrozen before writing, so values can only change until the element is frozen. OnFreeze
 * then freezes the view-field collection. Accept hands the element to a visitor for processing.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace AldaTec.Platform.Deployment.Model
{
	/// <summary>
	/// Represents a view of a list.
	/// </summary>
	[Serializable]
	[XmlRoot("ListView", Namespace = DeploymentModel.SchemaNamespace, IsNullable = false)]
	public class BRIRERELListViewElement : BRIRERELDeploymentElement
	{
        #region Fields

		private string _type;
		private string _title;
		private string _query;
		private string _scope;
		private string _aggregations;
		private string _aggregationsStatus;
		private string _contentTypeId;
		private string _formats;
		private bool _hidden;
		private bool _defaultView;
		private bool _defaultViewForContentType; 
		private bool _paged;
		private bool _personal;
		private uint _rowLimit;
		private BRIRERELStringElementCollection _viewFields;

        #endregion

        #region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BRIRERELListViewElement"/> class.
		/// </summary>
		public BRIRERELListViewElement()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BRIRERELListViewElement"/> class.
		/// </summary>
		public BRIRERELListViewElement( Guid id )
			: base( id )
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BRIRERELListViewElement"/> class from a given <see cref="BRIRERELListViewElement"/>.
		/// </summary>
		/// <param name="source"></param>
		internal BRIRERELListViewElement(BRIRERELListViewElement source)
			: base( source.Id )
		{
			if ( source == null )
			{
				throw new ArgumentNullException( "source" );
			}
			this._type = source._type;
			this._title = source._title;
			this._query = source._query;
			this._scope = source._scope;
			this._aggregations = source._aggregations;
			this._aggregationsStatus = source._aggregationsStatus;
			this._contentTypeId = source._contentTypeId;
			this._formats = source._formats;
			this._hidden = source._hidden;
			this._defaultView = source._defaultView;
			this._defaultViewForContentType = source._defaultViewForContentType;
			this._paged = source._paged;
			this._personal = source._personal;
			this._rowLimit = source._rowLimit;
			// The copy gets its own collection owned by this element and takes each field name by
			// value, so it shares no collection with the source. Reading source.ViewFields creates
			// an empty collection on an unfrozen source that had none.
			this._viewFields = new BRIRERELStringElementCollection( this );
			if ( source.ViewFields != null )
			{
				foreach ( BRIRERELStringElement element in source.ViewFields )
				{
					this._viewFields.Add( element.Value );
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BRIRERELListViewElement"/> class from a given <see cref="SPView"/>.
		/// </summary>
		/// <param name="source"></param>
		internal BRIRERELListViewElement(Microsoft.SharePoint.SPView source)
			: base( source.ID )
		{
			if ( source == null )
			{
				throw new ArgumentNullException( "source" );
			}

            this._type = source.Type;
			this._title = source.Title;
			this._query = source.Query;
			// The SharePoint scope enum value is stored by its name, which the Scope property
			// carries as plain text.
			this._scope = source.Scope.ToString();
			this._aggregationsStatus = source.AggregationsStatus;
			// An empty aggregations string leaves the field null rather than empty, so a
			// serialized view has no Aggregations element instead of an empty one.
			if ( !String.IsNullOrEmpty( source.Aggregations ) )
			{
				this._aggregations = source.Aggregations;
			}
			// Only an id string longer than two characters is kept. A string of two characters or
			// fewer leaves ContentTypeId null, and no ContentTypeId element is written.
			if ( source.ContentTypeId.ToString().Length > 2 )
			{
				this._contentTypeId = source.ContentTypeId.ToString();
			}
			this._formats = source.Formats;
			this._hidden = source.Hidden;
			this._defaultView = source.DefaultView;
			this._defaultViewForContentType = source.DefaultViewForContentType;
			this._paged = source.Paged;
			this._personal = source.PersonalView;
			this._rowLimit = source.RowLimit;
			this._viewFields = new BRIRERELStringElementCollection( this );
			// The SPView field names are copied one by one as plain strings into a collection
			// owned by this element.
			foreach ( string viewField in source.ViewFields )
			{
				this._viewFields.Add( viewField );
			}
		}

        #endregion

        #region Properties

		/// <summary>
		/// The id is stored in the base ElementId and written as an attribute. This setter has no
		/// FailIfFrozen call, so it stays writable after freezing.
		/// </summary>
		[XmlAttribute(AttributeName = "id")]
		public Guid Id
		{
			get
			{
				return this.ElementId;
			}
			set
			{
				this.ElementId = value;
			}
		}

		/// <summary>
		/// The properties marked XmlAttribute, from here through Personal, become attributes on the
		/// ListView element. The XmlElement properties after them become child elements.
		/// </summary>
		[XmlAttribute(AttributeName = "type")]
		public string Type
		{
			get
			{
				return this._type;
			}
			set
			{
				// The frozen check runs before the assignment, so a rejected change leaves the old
				// value in place.
				this.FailIfFrozen();
				this._type = value;
			}
		}

		[XmlAttribute(AttributeName = "hidden")]
		public bool Hidden
		{
			get
			{
				return this._hidden;
			}
			set
			{
				this.FailIfFrozen();
				this._hidden = value;
			}
		}

		[XmlAttribute(AttributeName = "default")]
		public bool DefaultView
		{
			get
			{
				return this._defaultView;
			}
			set
			{
				this.FailIfFrozen();
				this._defaultView = value;
			}
		}

		[XmlAttribute(AttributeName = "defaultForContentType")]
		public bool DefaultViewForContentType
		{
			get
			{
				return this._defaultViewForContentType;
			}
			set
			{
				this.FailIfFrozen();
				this._defaultViewForContentType = value;
			}
		}

		[XmlAttribute(AttributeName = "paged")]
		public bool Paged
		{
			get
			{
				return this._paged;
			}
			set
			{
				this.FailIfFrozen();
				this._paged = value;
			}
		}

		[XmlAttribute(AttributeName = "personal")]
		public bool Personal
		{
			get
			{
				return this._personal;
			}
			set
			{
				this.FailIfFrozen();
				this._personal = value;
			}
		}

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
		/// Because the type is unsigned, a negative row limit cannot be held.
		/// </summary>
		[XmlElement(ElementName = "RowLimit")]
		public uint RowLimit
		{
			get
			{
				return this._rowLimit;
			}
			set
			{
				this.FailIfFrozen();
				this._rowLimit = value;
			}
		}

		[XmlElement(ElementName = "Query")]
		public string Query
		{
			get
			{
				return this._query;
			}
			set
			{
				this.FailIfFrozen();
				this._query = value;
			}
		}

		[XmlElement(ElementName = "Scope")]
		public string Scope
		{
			get
			{
				return this._scope;
			}
			set
			{
				this.FailIfFrozen();
				this._scope = value;
			}
		}

		[XmlElement(ElementName = "Aggregations")]
		public string Aggregations
		{
			get
			{
				return this._aggregations;
			}
			set
			{
				this.FailIfFrozen();
				this._aggregations = value;
			}
		}

		[XmlElement(ElementName = "AggregationsStatus")]
		public string AggregationsStatus
		{
			get
			{
				return this._aggregationsStatus;
			}
			set
			{
				this.FailIfFrozen();
				this._aggregationsStatus = value;
			}
		}

		[XmlElement(ElementName = "ContentTypeId")]
		public string ContentTypeId
		{
			get
			{
				return this._contentTypeId;
			}
			set
			{
				this.FailIfFrozen();
				this._contentTypeId = value;
			}
		}

		[XmlElement(ElementName = "Formats")]
		public string Formats
		{
			get
			{
				return this._formats;
			}
			set
			{
				this.FailIfFrozen();
				this._formats = value;
			}
		}

		/// <summary>
		/// There is only a getter. The XML serializer fills this collection by reading it through
		/// the getter and adding each ViewField item. The collection is created lazily only while
		/// unfrozen, so a frozen element that never had one returns null.
		/// </summary>
		[XmlArray(ElementName = "ViewFields"), XmlArrayItem(ElementName = "ViewField")]
		public BRIRERELStringElementCollection ViewFields
		{
			get
			{
				if ( this._viewFields == null && !this.IsFrozen )
				{
					this._viewFields = new BRIRERELStringElementCollection( this );
				}
				return this._viewFields;
			}
		}

        #endregion

        #region Methods

		/// <summary>
		/// Freezing cascades to the view-field collection only when one exists. Without one, the
		/// field stays null and the ViewFields getter keeps returning null.
		/// </summary>
		protected override void OnFreeze()
		{
			if ( this._viewFields != null )
			{
				this._viewFields.Freeze();
			}
		}

		/// <summary>
		/// Double dispatch: passing this picks the visitor's Visit overload for list views. The
		/// context object is handed on unchanged.
		/// </summary>
		public override void Accept( ISPPDeploymentElementVisitor visitor, object context )
		{
			visitor.Visit( this, context );
		}
		#endregion
	}
}

namespace AldaTec.Platform.Deployment.Model {
    using System;
    using System.Xml.Serialization;
    using Microsoft.SharePoint;
    using AldaTec.Common;

    #region -- Types ------------------------------------------------------------

	/// <summary>
	/// Represents a file in a SharePoint project deployment package.
	/// </summary>
[Serializable]
[XmlRoot("FileElement", Namespace = "http://www.deployment-schema.example/platform/deployment", IsNullable = false)]
public class BRIRERELFileElement: BRIRERELAddressableElement {
		#region -- Fields -------------------------------------------------------

		private DateTime _created;
		private int _author;
		private string _listId;
		private string _itemId;
		private string _setupPath;
		private long _length;
		private long _totalLength;
		private BRIRERELFileVersionElementCollection _versions;
		private BRIRERELWebPartElementCollection _webParts;

		#endregion -- Fields ----------------------------------------------------

		#region -- Constructors -------------------------------------------------

		/// <summary>
		/// Creates an <see cref="BRIRERELFileElement"/> object.
		/// </summary>
		public BRIRERELFileElement() {}

		/// <summary>
		/// Creates an <see cref="BRIRERELFileElement"/> object and sets some properties.
		/// </summary>
		/// <param name="url">The file's URL.</param>
		public BRIRERELFileElement(string url): base(url) {}

		/// <summary>
		/// Clones a file element.
		/// </summary>
		/// <param name="source">A source file element.</param>
		public BRIRERELFileElement(BRIRERELFileElement source): base(source) {
			if (source == null) {
				throw new ArgumentNullException("source");
			}
			// Only scalar fields are copied. The clone has no versions or web parts until they are
			// created empty on first access.
			_created = source._created;
			_author = source._author;
			_listId = source._listId;
			_itemId = source._itemId;
			_setupPath = source._setupPath;
			_length = source._length;
			_totalLength = source._totalLength;
		}

		/// <summary>
		/// Creates an <see cref="BRIRERELFileElement"/> object using the provided SharePoint API file object.
		/// </summary>
		/// <param name="file">An API file object.</param>
		public BRIRERELFileElement(SPFile file): base(file.UniqueId, file.Url) {
			if (file == null) {
				throw new ArgumentNullException("file");
			}
			// TotalLength counts all stored versions, while Length counts only the current
			// content.
			_created = file.TimeCreated;
			_length = file.Length;
			_totalLength = file.TotalLength;
			// Reading Author can raise SPException. It is swallowed and Author stays 0, as it also
			// does when the author is null.
			try {
				SPUser author = file.Author;
				if (author != null) {
					_author = author.ID;
				}
			} catch (SPException) { 
			}
		}

		#endregion -- Constructors ----------------------------------------------

		#region -- Public Properties --------------------------------------------

		/// <summary>
		/// Gets the containing web element.
		/// </summary>
		[XmlIgnore]
		public BRIRERELWebElement ParentWeb => (BRIRERELWebElement) ParentElement.ParentElement;

		/// <summary>
		/// Gets or sets the file's creation date and time.
		/// </summary>
		[XmlAttribute(DataType = "dateTime", AttributeName = "created")]
		public DateTime Created {
			get { return _created; }
			set {
				FailIfFrozen();
				_created = value;
			}
		}

		/// <summary>
		/// Gets or sets the file's author.
		/// </summary>
		[XmlAttribute(AttributeName = "author")]
		public int Author {
			get { return _author; }
			set {
				FailIfFrozen();
				_author = value;
			}
		}

		/// <summary>
		/// Gets or sets the list in which the file is placed.
		/// </summary>
		[XmlAttribute(AttributeName = "listId")]
		public string ListId {
			get { return _listId; }
			set {
				FailIfFrozen();
				_listId = value;
			}
		}

		/// <summary>
		/// Gets or sets the ID of a list item that represents the file.
		/// </summary>
		[XmlAttribute(AttributeName = "itemId")]
		public string ItemId {
			get { return _itemId; }
			set {
				FailIfFrozen();
				_itemId = value;
			}
		}

		/// <summary>
		/// Gets or sets the setup path of the file.
		/// </summary>
		[XmlAttribute(AttributeName = "setupPath")]
		public string SetupPath {
			get { return _setupPath; }
			set {
				FailIfFrozen();
				_setupPath = value;
			}
		}

		/// <summary>
		/// Gets or sets the file size in bytes.
		/// </summary>
		[XmlAttribute(AttributeName = "length")]
		public long Length {
			get { return _length; }
			set {
				FailIfFrozen();
				_length = value;
			}
		}

		/// <summary>
		/// Gets or sets the total size of the file with all its versions in bytes.
		/// </summary>
		[XmlAttribute(AttributeName = "totalLength")]
		public long TotalLength {
			get { return _totalLength; }
			set {
				FailIfFrozen();
				_totalLength = value;
			}
		}

		/// <summary>
		/// Gets a collection of file's versions.
		/// </summary>
		[XmlArray(ElementName = "Versions")]
		[XmlArrayItem(ElementName = "Version")]
		public BRIRERELFileVersionElementCollection Versions {
			get {
				// The collection is created lazily and only while unfrozen. After freeze this
				// returns null if no versions were kept (see OnFreeze).
				if (_versions == null && !IsFrozen) {
					_versions = new BRIRERELFileVersionElementCollection(this);
				}
				return _versions;
			}
		}

		/// <summary>
		/// Gets a collection of web parts on the page.
		/// </summary>
		[XmlArray(ElementName = "WebParts")]
		[XmlArrayItem(ElementName = "WebPart")]
		public BRIRERELWebPartElementCollection WebParts {
			get {
				if (_webParts == null && !IsFrozen) {
					_webParts = new BRIRERELWebPartElementCollection(this);
				}
				return _webParts;
			}
		}

		/// <summary>
		/// Gets the latest file version.
		/// </summary>
		[XmlIgnore]
		public BRIRERELFileVersionElement LastVersion {
			get {
				// Reads the field rather than Versions, so asking never creates a collection. The
				// last entry is the latest only in oldest-first order, which Sort produces.
				if (_versions != null && _versions.Count > 0) {
					return _versions[_versions.Count - 1];
				}
				return null;
			}
		}

		/// <summary>
		/// Gets a value indicating if there are file versions.
		/// </summary>
		[XmlIgnore]
		public bool HasVersions => _versions != null && _versions.Count > 0;

		/// <summary>
		/// Gets a value indicating if there are web parts on the page.
		/// </summary>
		[XmlIgnore]
		public bool HasWebParts => _webParts != null && _webParts.Count > 0;

		/// <summary>
		/// Gets a value indicating if there are versioned web parts on the page.
		/// </summary>
		[XmlIgnore]
		public bool HasVersionedWebParts {
			get {
				// True if any version carries its own web parts, regardless of the file-level
				// WebParts.
				if (_versions != null) {
					foreach (BRIRERELFileVersionElement version in _versions) {
						if (version.HasWebParts) {
							return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Gets the file name without the containing folder path.
		/// </summary>
		[XmlIgnore]
		public string Name {
			get {
				// Example: "Pages/Home.aspx" gives "Home.aspx". A URL with no slash, or whose only
				// slash is the first character, is returned whole.
				int index = Url.LastIndexOf('/');
				if (index > 0) {
					return Url.Substring(index + 1);
				}
				return Url;
			}
		}

		/// <summary>
		/// Gets the absolute URL of the file.
		/// </summary>
		[XmlIgnore]
		public override string ServerUrl {
			// Url is relative to the parent web, so the web's absolute URL is put in front of it.
			get { return Common.Url.Combine(ParentWeb.ServerUrl, Url); }
		}

		/// <summary>
		/// Gets the list, in which the file is placed.
		/// </summary>
		[XmlIgnore]
		public BRIRERELListElement DocumentLibrary {
			get {
				// ListId is kept as a string. A non-empty value must parse as a Guid, or the Guid
				// constructor throws FormatException.
				if (String.IsNullOrEmpty(_listId)) {
					return null;
				}
				return ParentWeb.Lists[new Guid(_listId)];
			}
		}

		/// <summary>
		/// Gets the list item, which represents the file.
		/// </summary>
		[XmlIgnore]
		public BRIRERELListItemElement Item {
			get {
				// Both IDs are needed, and ItemId must be an integer string. Null is returned when
				// either ID is empty or the list is not found in the parent web.
				if (!String.IsNullOrEmpty(_listId) && !String.IsNullOrEmpty(_itemId)) {
					int itemId = Int32.Parse(_itemId);
					BRIRERELListElement list = ParentWeb.Lists[new Guid(_listId)];
					if (list != null) {
						return list.GetItem(itemId);
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Gets a value indicating if the file is customized (does not contain the setup path property).
		/// </summary>
		[XmlIgnore]
		public bool IsCustomized => String.IsNullOrEmpty(_setupPath);

		/// <summary>
		/// Gets the file disk space usage in bytes.
		/// </summary>
		/// <remarks>Represents the length of the last version.</remarks>
		[XmlIgnore]
		public long Size => LastVersion?.Length ?? 0;

		/// <summary>
		/// Gets the versions disk space usage in bytes.
		/// </summary>
		/// <remarks>Represents the length of all the versions except the last one.</remarks>
		[XmlIgnore]
		public long VersionsSize {
			get {
				long size = 0;
				// Sums every version except the last. Example: lengths 10, 20, 30 give 30, and a
				// single version gives 0.
				for (int i = (_versions?.Count ?? 0) - 1, count = 0; count < i; count++) {
					size += _versions[count].Length;
				}
				return size;
			}
		}

		#endregion -- Public Properties -----------------------------------------

		#region -- Protected Methods --------------------------------------------

		/// <summary>
		/// Freezes collections.
		/// </summary>
		protected override void OnFreeze() {
			// Empty collections are dropped rather than frozen. The frozen getters then return
			// null, and the XML leaves the element out.
			if (HasVersions) {
				_versions.Freeze();
			} else {
				_versions = null;
			}
			if (HasWebParts) {
				_webParts.Freeze();
			} else {
				_webParts = null;
			}
		}

		#endregion -- Protected Methods -----------------------------------------

		public override void Accept(ISPPDeploymentElementVisitor visitor, object context) {
			visitor.Visit(this, context);
		}
	}

	#endregion -- Types ----------------------------------------------------------
}

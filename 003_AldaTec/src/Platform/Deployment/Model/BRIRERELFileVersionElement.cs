namespace AldaTec.Platform.Deployment.Model {
    using System;
    using System.Xml.Serialization;
    using Microsoft.SharePoint;

    #region -- Types ------------------------------------------------------------

	/// <summary>
	/// Represents a version of a deployment package file.
	/// </summary>
[Serializable]
[XmlRoot("FileVersion", Namespace = "http://www.deployment-schema.example/platform/deployment", IsNullable = false)]
public class BRIRERELFileVersionElement: BRIRERELDeploymentElement {
		#region -- Fields -------------------------------------------------------

		private DateTime _modified;
		private int _editor;
		private string _version;
		private string _content;
		private string _checkInComment;
		private long _length;
		private BRIRERELWebPartElementCollection _webParts;
		private BRIRERELPropertyElementCollection _properties;

		#endregion -- Fields ----------------------------------------------------

		#region -- Constructors -------------------------------------------------

		/// <summary>
		/// Creates a default <see cref="BRIRERELFileVersionElement"/> object.
		/// </summary>
		public BRIRERELFileVersionElement() {}

		/// <summary>
		/// Creates an <see cref="BRIRERELFileVersionElement"/> object and sets some properties.
		/// </summary>
		/// <param name="content">The name of the file containing the version's content under the root unit folder.</param>
		/// <param name="version">The file version.</param>
		public BRIRERELFileVersionElement(string content, string version) {
			_content = content;
			_version = version;
		}

		/// <summary>
		/// Copies an existing file version element.
		/// </summary>
		/// <param name="source">A source element to copy.</param>
		internal BRIRERELFileVersionElement(BRIRERELFileVersionElement source): base(source.ElementId) {
			if (source == null) {
				throw new ArgumentNullException("source");
			}
			// Only scalar fields are copied. Web parts and properties are not carried over.
			_modified = source._modified;
			_editor = source._editor;
			_version = source._version;
			_content = source._content;
			_length = source._length;
			_checkInComment = source._checkInComment;
		}

		internal BRIRERELFileVersionElement(SPFile source) {
			if (source == null) {
				throw new ArgumentNullException("source");
			}
			// Records the file's current state as a version, labelled with the UI version label,
			// e.g. "3.0".
			_modified = source.TimeLastModified;
			_version = source.UIVersionLabel;
			_length = source.Length;
			// An empty comment stays null, so no empty CheckInComment element is written.
			if (!String.IsNullOrEmpty(source.CheckInComment)) {
				_checkInComment = source.CheckInComment;
			}
			// An SPException while reading the editor is swallowed, and Editor stays 0.
			try {
				SPUser editor = source.ModifiedBy;
				if (editor != null) {
					_editor = editor.ID;
				}
			} catch (SPException) { 
			}
		}

		internal BRIRERELFileVersionElement(SPFileVersion source) {
			// version.CreatedBy is buggy: it even throws an exception on an attempt to read the property
			_modified = source.Created.ToUniversalTime();
			_version = source.VersionLabel;
			_length = source.Length;
			if (!String.IsNullOrEmpty(source.CheckInComment)) {
				_checkInComment = source.CheckInComment;
			}
			try {
				SPUser editor = source.CreatedBy;
				if (editor != null) {
					_editor = editor.ID;
				}
			} catch (SPException) { 
			}
		}

		#endregion -- Constructors ----------------------------------------------

		#region -- Public Properties --------------------------------------------

		/// <summary>
		/// Gets the containing file element.
		/// </summary>
		[XmlIgnore]
		public BRIRERELFileElement ParentFile => (BRIRERELFileElement) ParentElement.ParentElement;

		/// <summary>
		/// Gets or sets the version modification date and time.
		/// </summary>
		[XmlAttribute(DataType = "dateTime", AttributeName = "modified")] 
		public DateTime Modified {
			get { return _modified; }
			set {
				FailIfFrozen();
				_modified = value;
			}
		}

		/// <summary>
		/// Gets or sets the SharePoint account who modified the file version.
		/// </summary>
		[XmlAttribute(AttributeName = "editor")]
		public int Editor {
			get { return _editor; }
			set {
				FailIfFrozen();
				_editor = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the file containing the version's content relative to the root unit folder.
		/// </summary>
		[XmlAttribute(AttributeName = "content")]
		public string Content {
			get { return _content; }
			set {
				FailIfFrozen();
				_content = value;
			}
		}

		/// <summary>
		/// Gets or sets the file version.
		/// </summary>
		[XmlAttribute(AttributeName = "version")]
		public string Version {
			get { return _version; }
			set {
				FailIfFrozen();
				_version = value;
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
		/// Gets or sets the user comment, supprovided when the user checks-in the version, and describing the changes he made to the file.
		/// </summary>
		[XmlElement(ElementName = "CheckInComment")]
		public string CheckInComment {
			get { return _checkInComment; }
			set {
				FailIfFrozen();
				_checkInComment = value;
			}
		}

		/// <summary>
		/// Gets a collection of web parts on the page.
		/// </summary>
		[XmlArray(ElementName = "WebParts")]
		[XmlArrayItem(ElementName = "WebPart")]
		public BRIRERELWebPartElementCollection WebParts {
			get {
				// Created lazily and only while unfrozen. After freeze this is null when the
				// version had no web parts.
				if (_webParts == null && !IsFrozen) {
					_webParts = new BRIRERELWebPartElementCollection(this);
				}
				return _webParts;
			}
		}

		/// <summary>
		/// Gets a collection of this version's properties: file metadata used by workflows.
		/// </summary>
		[XmlArray(ElementName = "Properties")]
		[XmlArrayItem(ElementName = "Property")]
		public BRIRERELPropertyElementCollection Properties {
			get {
				if (_properties == null && !IsFrozen) {
					_properties = new BRIRERELPropertyElementCollection(this);
				}
				return _properties;
			}
		}

		/// <summary>
		/// Gets a value indicating if the file version contains web parts on the page.
		/// </summary>
		[XmlIgnore]
		public bool HasWebParts => _webParts != null && _webParts.Count > 0;

		/// <summary>
		/// Gets a value indicating if the file version has properties.
		/// </summary>
		[XmlIgnore]
		public bool HasProperties => _properties != null && _properties.Count > 0;

		/// <summary>
		/// Gets a value indicating if this version is a minor (mark of a draft).
		/// </summary>
		[XmlIgnore]
		public bool IsMinorVersion {
			get {
				if (_version != null) {
					// Example: "2.0" is major and "2.1" is minor. A label that is null, has no
					// dot, or starts with a dot counts as major.
					int index = _version.IndexOf('.');
					if (index > 0) {
						return _version.Substring(index + 1) != "0";
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Gets a list item version, based on which this file version is built (if the file is placed in a list).
		/// </summary>
		[XmlIgnore]
		public BRIRERELListItemVersionElement Item {
			get {
                // Looks up the list item version with the same label. The result is null when the
                // file has no list item.
                BRIRERELListItemElement item = ParentFile.Item;
				return item?.GetVersion(_version);
			}
		}

		#endregion -- Public Properties -----------------------------------------

        #region -- Protected Methods --------------------------------------------

		/// <summary>
		/// Freezes collections.
		/// </summary>
		protected override void OnFreeze() {
			// Empty collections are dropped rather than frozen, so frozen getters return null and
			// the XML omits them.
			if (HasProperties) {
				_properties.Freeze();
			} else {
				_properties = null;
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

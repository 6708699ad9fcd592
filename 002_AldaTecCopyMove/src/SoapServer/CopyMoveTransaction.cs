/*
 * The request sent to Copy and Move, serialized as XML with Id as an attribute and the other
 * values as elements. The source and target URLs each have two property names over a single field,
 * and only the FolderUrl names appear in the XML. Every flag starts false except IncludeFolders
 * and IncludeAttachments, FileExistsAction starts as Default, and the arrays and strings start
 * null.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace AldaTec.CopyMove
{
	[XmlType(TypeName="CopyMoveTransaction")]
	public class CopyMoveTransaction
	{
		/// <summary>
		/// A null or empty id makes the service generate one. An id that is already running makes
		/// the service fail with CopyMoveException.
		/// </summary>
		private string _id = null;
		private string _sourceFolderUrl = null;
		private string _targetFolderUrl = null;
		/// <summary>
		/// The arrays stay null rather than empty until they are set.
		/// </summary>
		private string[] _items = null;
		private bool _includeVersions = false;
		private bool _includeSecurity = false;
		private bool _overwriteFiles = false;
		private bool _haltOnWarning = false;
        private bool _haltOnNonFatalError = false;
		private bool _includeTimestamps = false;
		private bool _includeUserInfo = false;
		/// <summary>
		/// These two flags start true, unlike all the others.
		/// </summary>
		private bool _includeFolders = true;
		private bool _includeAttachments = true;
		private CopyMoveFileExistsAction _fileExistsAction = CopyMoveFileExistsAction.Default;
		private string[] _excludeProperties = null;
		private string _exportFilter = null;

		public CopyMoveTransaction()
		{
		}

		public CopyMoveTransaction(string id)
		{
			_id = id;
		}

		[XmlAttribute("Id")]
		public string Id
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// The source folder (or item) URL; the SOAP contract writes it as SourceFolderUrl.
		/// </summary>
		[XmlIgnore]
		public string SourceUrl
		{
			// Reads and writes the same field as SourceFolderUrl, so a value set through either
			// name is seen through both; TargetUrl pairs with TargetFolderUrl in the same way.
			get { return _sourceFolderUrl; }
			set { _sourceFolderUrl = value; }
		}

		/// <summary>
		/// The target folder URL; the SOAP contract writes it as TargetFolderUrl.
		/// </summary>
		[XmlIgnore]
		public string TargetUrl
		{
			get { return _targetFolderUrl; }
			set { _targetFolderUrl = value; }
		}

		/// <summary>
		/// IgnoreDataMember keeps the FolderUrl names out of data-contract serialization, while
		/// XmlIgnore keeps the short aliases out of XML, so each serializer writes each URL once.
		/// </summary>
		[IgnoreDataMember]
		[XmlElement(ElementName="SourceFolderUrl")]
		public string SourceFolderUrl
		{
			get { return _sourceFolderUrl; }
			set { _sourceFolderUrl = value; }
		}

		[IgnoreDataMember]
		[XmlElement(ElementName="TargetFolderUrl")]
		public string TargetFolderUrl
		{
			get { return _targetFolderUrl; }
			set { _targetFolderUrl = value; }
		}

		[XmlArray(ElementName="Items")]
		[XmlArrayItem(ElementName="Item")]
		public string[] Items
		{
			get { return _items; }
			set { _items = value; }
		}

		[XmlElement(ElementName="IncludeVersions")]
		public bool IncludeVersions
		{
			get { return _includeVersions; }
			set { _includeVersions = value; }
		}

		[XmlElement(ElementName="IncludeSecurity")]
		public bool IncludeSecurity
		{
			get { return _includeSecurity; }
			set { _includeSecurity = value; }
		}

		[XmlElement(ElementName="OverwriteFiles")]
		public bool OverwriteFiles
		{
			get { return _overwriteFiles; }
			set { _overwriteFiles = value; }
		}

		[XmlElement(ElementName="HaltOnWarning")]
		public bool HaltOnWarning
		{
			get { return _haltOnWarning; }
			set { _haltOnWarning = value; }
		}

		[XmlElement(ElementName = "HaltOnNonFatalError")]
		public bool HaltOnNonFatalError
		{
			get { return _haltOnNonFatalError; }
			set { _haltOnNonFatalError = value; }
		}

		[XmlElement(ElementName = "IncludeTimestamps")]
		public bool IncludeTimestamps
		{
			get { return _includeTimestamps; }
			set { _includeTimestamps = value; }
		}

		[XmlElement(ElementName = "IncludeUserInfo")]
		public bool IncludeUserInfo
		{
			get { return _includeUserInfo; }
			set { _includeUserInfo = value; }
		}

		[XmlElement(ElementName = "IncludeFolders")]
		public bool IncludeFolders
		{
			get { return _includeFolders; }
			set { _includeFolders = value; }
		}

		[XmlElement(ElementName = "IncludeAttachments")]
		public bool IncludeAttachments
		{
			get { return _includeAttachments; }
			set { _includeAttachments = value; }
		}

		[XmlElement(ElementName = "FileExistsAction")]
		public CopyMoveFileExistsAction FileExistsAction
		{
			get { return _fileExistsAction; }
			set { _fileExistsAction = value; }
		}

		[XmlArray(ElementName = "ExcludeProperties")]
		[XmlArrayItem(ElementName = "Property")]
		public string[] ExcludeProperties
		{
			get { return _excludeProperties; }
			set { _excludeProperties = value; }
		}

		/// <summary>
		/// CAML filter (Where/OrderBy) that limits an export to the items of a view.
		/// </summary>
		[XmlElement(ElementName = "ExportFilter")]
		public string ExportFilter
		{
			get { return _exportFilter; }
			set { _exportFilter = value; }
		}
	}
}

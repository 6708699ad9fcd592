using System.Xml.Serialization;

namespace AldaTec.CopyMove.SoapServer 
{
	[XmlType(TypeName="CopyMoveTransaction")]
	public class CopyMoveTransaction
	{
		private string _id = null;
		private string _sourceFolderUrl = null;
		private string _targetFolderUrl = null;
		private string[] _items = null;
		private bool _includeVersions = false;
		private bool _includeSecurity = false;
		private bool _overwriteFiles = false;
		private bool _haltOnWarning = false;
        private bool _haltOnNonFatalError = false;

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

		[XmlElement(ElementName="SourceFolderUrl")]
		public string SourceFolderUrl
		{
			get { return _sourceFolderUrl; }
			set { _sourceFolderUrl = value; }
		}

		[XmlElement(ElementName="TargetFolderUrl")]
		public string TargetFolderUrl
		{
			get { return _targetFolderUrl; }
			set { _targetFolderUrl = value; }
		}

		/// <summary>
		/// Serialized as an Items element that holds one Item element per entry. Null when the
		/// element is absent.
		/// </summary>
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
	}
}

using System.Xml.Serialization;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// A copy, move, export or import of items: the items (URLs, GUIDs, IDs or wildcards) under
    /// the source URL go to the target URL.
    /// </summary>
    [XmlType(TypeName = "CopyMoveItemTransaction")]
    public class CopyMoveItemTransaction : CopyMoveTransaction
    {
        private bool _enforceRequiredFieldValues = false;
        private string[] _defaultFieldValues = null;
        private string[] _overrideFieldValues = null;
        private string[] _contentTypeMappings = null;
        private string[] _fieldMappings = null;

        public CopyMoveItemTransaction()
        {
        }

        public CopyMoveItemTransaction(string id)
            : base(id)
        {
        }

        [XmlElement(ElementName = "EnforceRequiredFieldValues")]
        public bool EnforceRequiredFieldValues
        {
            get { return _enforceRequiredFieldValues; }
            set { _enforceRequiredFieldValues = value; }
        }

        /// <summary>
        /// Default field values as "FieldName=Value".
        /// </summary>
        [XmlArray(ElementName = "DefaultFieldValues")]
        [XmlArrayItem(ElementName = "Value")]
        public string[] DefaultFieldValues
        {
            get { return _defaultFieldValues; }
            set { _defaultFieldValues = value; }
        }

        /// <summary>
        /// Field values as "FieldName=Value" set on the copied item over what it brings
        /// (NewFileDialog: one document copied with a new name and the values of its form).
        /// </summary>
        [XmlArray(ElementName = "OverrideFieldValues")]
        [XmlArrayItem(ElementName = "Value")]
        public string[] OverrideFieldValues
        {
            get { return _overrideFieldValues; }
            set { _overrideFieldValues = value; }
        }

        [XmlArray(ElementName = "ContentTypeMappings")]
        [XmlArrayItem(ElementName = "Mapping")]
        public string[] ContentTypeMappings
        {
            get { return _contentTypeMappings; }
            set { _contentTypeMappings = value; }
        }

        [XmlArray(ElementName = "FieldMappings")]
        [XmlArrayItem(ElementName = "Mapping")]
        public string[] FieldMappings
        {
            get { return _fieldMappings; }
            set { _fieldMappings = value; }
        }

        internal bool HasItems => this.Items != null && this.Items.Length > 0;

        internal bool HasDefaultFieldValues => _defaultFieldValues != null && _defaultFieldValues.Length > 0;

        internal bool HasOverrideFieldValues => _overrideFieldValues != null && _overrideFieldValues.Length > 0;

        internal CopyMoveItemTransaction Clone() => (CopyMoveItemTransaction)this.MemberwiseClone();

        internal bool HasContentTypeMappings => _contentTypeMappings != null && _contentTypeMappings.Length > 0;

        internal bool HasFieldMappings => _fieldMappings != null && _fieldMappings.Length > 0;
    }

    /// <summary>
    /// An export of a whole list: its settings, views and content as chosen.
    /// </summary>
    [XmlType(TypeName = "CopyMoveListTransaction")]
    public class CopyMoveListTransaction : CopyMoveTransaction
    {
        private bool _includeSettings = true;
        private bool _includeViews = true;
        private bool _includeContent = true;

        public CopyMoveListTransaction()
        {
        }

        public CopyMoveListTransaction(string id)
            : base(id)
        {
        }

        [XmlElement(ElementName = "IncludeSettings")]
        public bool IncludeSettings
        {
            get { return _includeSettings; }
            set { _includeSettings = value; }
        }

        [XmlElement(ElementName = "IncludeViews")]
        public bool IncludeViews
        {
            get { return _includeViews; }
            set { _includeViews = value; }
        }

        [XmlElement(ElementName = "IncludeContent")]
        public bool IncludeContent
        {
            get { return _includeContent; }
            set { _includeContent = value; }
        }
    }
}

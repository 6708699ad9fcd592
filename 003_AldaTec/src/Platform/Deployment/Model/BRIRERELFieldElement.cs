namespace AldaTec.Platform.Deployment.Model 
{	
    using System;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using System.Xml;
	using System.Xml.Serialization;
	using Microsoft.SharePoint;
    using System.ComponentModel;
    using AldaTec.ComponentModel;

	/// <summary>
	/// Defines a SharePoint site column or list field/column as a deployment element.
	/// </summary>
	/// <remarks>
	/// Deployment elements of this type are packed in the manifest of the package whenever the definition of a site column
	/// or list field/column is deployed.
	/// </remarks>
    [Serializable]
	public abstract class BRIRERELFieldElement : BRIRERELDeploymentElement
    {
		#region member variables

		private string _name;
		private string _title;
		private string _description;
		private string _group;
		private string _defaultValue;
		private string _validationFormula;
		private string _validationMessage;
		
		/// <summary>
		/// The initial values match the DefaultValue attributes on the properties. XmlSerializer
		/// leaves out attributes equal to those defaults, and on reading falls back to these
		/// initializers.
		/// </summary>
		private bool _hidden = false;
		private bool _readOnly = false;
		private bool _fromBaseType = false;
		/// <summary>
		/// Defaults to true, unlike the other flags. AllowDeletion is therefore written to XML only
		/// when it is false.
		/// </summary>
		private bool _allowDeletion = true;
		private bool _required = false;
		private bool _indexed = false;
		private bool _noCrawl = false;
		private bool _enforceUniqueValues = false;
		
		#endregion

		#region constructors

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
		protected BRIRERELFieldElement()
		{
		}

		/// <summary>
		/// Creates a new instance of this class with the settings from the specified source.
		/// </summary>
		/// <param name="source">The field to create this deployment element for.</param>
		/// <exception cref="ArgumentNullException">The value specified for <paramref name="source"/> is a null reference (<b>Nothing</b>
		/// in Visual Basic).</exception>
		protected BRIRERELFieldElement(SPField source) : base(source.Id)
        {
			if (null == source) throw new ArgumentNullException("source");

			_name = source.InternalName;
			_title = source.Title;
			// Empty descriptions and default values stay null, so ToSchemaXml omits them.
			if (! string.IsNullOrEmpty(source.Description))_description = source.Description;
			_group = source.Group;
			if (! string.IsNullOrEmpty(source.DefaultValue))_defaultValue = source.DefaultValue;
			_hidden = source.Hidden;
			_readOnly = source.ReadOnlyField;
			_fromBaseType = source.FromBaseType;
			// A source without a value keeps the initial true.
			if (source.AllowDeletion.HasValue) 
				_allowDeletion = source.AllowDeletion.Value;
			_required = source.Required;
			_indexed = source.Indexed;
			_noCrawl = source.NoCrawl;
			_enforceUniqueValues = source.EnforceUniqueValues;
			_validationFormula = source.ValidationFormula;
			_validationMessage = source.ValidationMessage;
		}

		/// <summary>
		/// Copies the private fields directly, so the new element gets the same Id and the frozen
		/// check is not involved.
		/// </summary>
		internal BRIRERELFieldElement(BRIRERELFieldElement source) : base(source.Id)
		{
			if (null == source) throw new ArgumentNullException("source");

			_name = source._name;
			_title = source._title;
			_description = source._description;
			_group = source._group;
			_defaultValue = source._defaultValue;
			_hidden = source._hidden;
			_readOnly = source._readOnly;
			_fromBaseType = source._fromBaseType;
			_allowDeletion = source._allowDeletion;
			_required = source._required;
			_indexed = source._indexed;
			_noCrawl = source._noCrawl;
			_enforceUniqueValues = source._enforceUniqueValues;
			_validationFormula = source._validationFormula;
			_validationMessage = source._validationMessage;
		}

		#endregion

		#region properties

        /// <summary>
        /// Acts as an alias for the <see cref="P:BRIRERELDeploymentElement.ElementId"/> property.
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public Guid Id
		{
            get { return this.ElementId; }
            // Writes go directly to ElementId, the value used for the schema "ID" attribute.
            set { this.ElementId = value; }
        }

        /// <summary>
		/// Gets or sets the name of the current field.
		/// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string Name
		{
			get { return _name; }
			set
			{
                FailIfFrozen();
				
				_name = value;
			}
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the current field is hidden.
        /// </summary>
		/// <value>
		/// The default value of this property is <b>false</b>.
		/// </value>
		[DefaultValue(false)]
        [XmlAttribute(AttributeName = "hidden")]
        public bool Hidden
		{
			get { return _hidden; }
			set
			{
                FailIfFrozen();
				
				_hidden = value;
			}
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the current field is read only.
        /// </summary>
		/// <value>
		/// The default value of this property is <b>false</b>.
		/// </value>
		[DefaultValue(false)]
        [XmlAttribute(AttributeName = "readonly")]
        public bool ReadOnly
		{
			get { return _readOnly; }
			set
			{
                FailIfFrozen();
				
				_readOnly = value;
			}
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the current field was inherited from a base type.
        /// </summary>
		/// <value>
		/// The default value of this property is <b>false</b>.
		/// </value>
		[DefaultValue(false)]
        [XmlAttribute(AttributeName = "fromBaseType")]
        public bool FromBaseType
		{
			get { return _fromBaseType; }
			set
			{
                FailIfFrozen();
				
				_fromBaseType = value;
			}
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the current user can delete the current field.
        /// </summary>
		/// <value>
		/// The default value of this property is <b>true</b>.
		/// </value>
		[DefaultValue(true)]
        [XmlAttribute(AttributeName = "allowDeletion")]
        public bool AllowDeletion
		{
			get { return _allowDeletion; }
			set
			{
                FailIfFrozen();
				
				_allowDeletion = value;
			}
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the values for the current field must be unique in the list.
        /// </summary>
		/// <value>
		/// The default value of this property is <b>false</b>.
		/// </value>
		[DefaultValue(false)]
        [XmlAttribute(AttributeName = "unique")]
        public bool EnforceUniqueValues
		{
			get { return _enforceUniqueValues; }
			set
			{
                FailIfFrozen();

                _enforceUniqueValues = value;
			}
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the data in the current field is required.
        /// </summary>
		/// <value>
		/// The default value of this property is <b>false</b>.
		/// </value>
		[DefaultValue(false)]
        [XmlAttribute(AttributeName = "required")]
        public bool Required
		{
			get { return _required; }
			set
			{
                FailIfFrozen();
				
				_required = value;
			}
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the current field is indexed.
        /// </summary>
		/// <value>
		/// The default value of this property is <b>false</b>.
		/// </value>
		[DefaultValue(false)]
        [XmlAttribute(AttributeName = "indexed")]
        public bool Indexed
		{
			get { return _indexed; }
			set
			{
                FailIfFrozen();
				
				_indexed = value;
			}
        }

        /// <summary>
        /// Gets or sets a value that indicates whether to exclude the current field from search crawls.
        /// </summary>
		/// <value>
		/// The default value of this property is <b>false</b>.
		/// </value>
		[DefaultValue(false)]
        [XmlAttribute(AttributeName = "noCrawl")]
        public bool NoCrawl
		{
			get { return _noCrawl; }
			set
			{
                FailIfFrozen();
				
				_noCrawl = value;
			}
        }

		/// <summary>
		/// Gets or sets the title of the current field.
		/// </summary>
		[XmlElement(ElementName = "Title")]
		public string Title
		{
			get { return _title; }
			set
			{
                FailIfFrozen();
				
				_title = value;
			}
		}

		/// <summary>
		/// Gets or sets the description of the current field.
		/// </summary>
		[XmlElement(ElementName = "Description")]
		public string Description
		{
			get { return _description; }
			set
			{
                FailIfFrozen();
				
				_description = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the group for the current field.
		/// </summary>
		[XmlElement(ElementName = "Group")]
		public string Group
		{
			get { return _group; }
			set
			{
                FailIfFrozen();
				
				_group = value;
			}
		}

		/// <summary>
		/// Gets or sets the default value of the current field.
		/// </summary>
		[XmlElement(ElementName = "DefaultValue")]
		public string DefaultValue
		{
			get { return _defaultValue; }
			set
			{
                FailIfFrozen();
				
				_defaultValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the formula defined for validation of the current field.
		/// </summary>
		[XmlElement(ElementName = "ValidationFormula")]
		public string ValidationFormula
		{
			get { return _validationFormula; }
			set
			{
                FailIfFrozen();
				
				_validationFormula = value;
			}
		}

		/// <summary>
		/// Gets or sets the message defined for validation of the current field.
		/// </summary>
		[XmlElement(ElementName = "ValidationMessage")]
		public string ValidationMessage
		{
			get { return _validationMessage; }
			set
			{
                FailIfFrozen();
				
				_validationMessage = value;
			}
		}

		#endregion

		#region public/protected instance methods

		/// <summary>
		/// Creates a SharePoint field schema XML fragment for the current deployment packaged field.
		/// </summary>
        /// <returns>The created SharePoint field schema XML fragment for the current deployment packaged field.</returns>
        [AldaTec.ComponentModel.NonMutating]
		public string ToSchemaXml()
        {
			// The initial capacity is 512 characters. The builder grows as needed.
			StringBuilder builder = new StringBuilder(0x200);
			XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = false;
            // No XML declaration, so the result is a fragment that can be passed on as field
            // schema.
            settings.OmitXmlDeclaration = true;

			// The writer must be disposed before the builder is read, because disposal flushes any
			// buffered output.
			using (XmlWriter writer = XmlWriter.Create(new StringWriter(builder), settings))
			{
				writer.WriteStartElement("Field");
				// The "B" format gives the GUID in braces, like
				// {00000000-0000-0000-0000-000000000000}.
				writer.WriteAttributeString("ID", Id.ToString("B"));
				writer.WriteAttributeString("Type", Type.ToString());
				writer.WriteAttributeString("Name", _name);
				// StaticName is always the same as Name.
				writer.WriteAttributeString("StaticName", _name);
				writer.WriteAttributeString("DisplayName", _title);
				// The invariant culture gives "True"/"False", which are then uppercased to
				// "TRUE"/"FALSE".
				writer.WriteAttributeString("Hidden", _hidden.ToString(CultureInfo.InvariantCulture).ToUpper());
				writer.WriteAttributeString("ReadOnly", _readOnly.ToString(CultureInfo.InvariantCulture).ToUpper());
				writer.WriteAttributeString("AllowDeletion", _allowDeletion.ToString(CultureInfo.InvariantCulture).ToUpper());
				writer.WriteAttributeString("Required", _required.ToString(CultureInfo.InvariantCulture).ToUpper());
				writer.WriteAttributeString("Indexed", _indexed.ToString(CultureInfo.InvariantCulture).ToUpper());
                // EnforceUniqueValues is only written when the field is indexed. Otherwise the
                // flag does not appear in the schema.
                if (_indexed)
				    writer.WriteAttributeString("EnforceUniqueValues", _enforceUniqueValues.ToString(CultureInfo.InvariantCulture).ToUpper());
				if (!string.IsNullOrEmpty(_description))
					writer.WriteAttributeString("Description", _description);
				if (!string.IsNullOrEmpty(_group))
					writer.WriteAttributeString("Group", _group);
				// RowOrdinal is always written as 0, whatever the field type.
				writer.WriteAttributeString("RowOrdinal", "0");
				// Subclass output goes after all base attributes and before the Default and
				// Validation elements. A subclass can still add attributes only as long as it
				// writes them before any child element.
				WriteSchemaXml(writer);
				if (! string.IsNullOrEmpty(_defaultValue))
				{
					writer.WriteStartElement("Default");
					writer.WriteString(_defaultValue);
					writer.WriteEndElement();
				}
				// The validation message is written only together with a formula. A message
				// without a formula is dropped.
				if (! string.IsNullOrEmpty(_validationFormula))
				{
					writer.WriteStartElement("Validation");
					if (! string.IsNullOrEmpty(_validationMessage))
						writer.WriteAttributeString("Message", _validationMessage);
					writer.WriteString(_validationFormula);
					writer.WriteEndElement();
				}
				// Closes Field. Dispose then flushes the result into the builder.
				writer.WriteEndElement();
			}

            return builder.ToString();
		}

		#endregion

		#region abstract members

		/// <summary>
		/// Gets the type of the field that an instance of this class represents.
		/// </summary>
		public abstract SPFieldType Type { get; }

		/// <summary>
		/// Writes additional SharePoint field schema XML to the specified XML writer.
		/// </summary>
		/// <param name="writer">The XML writer to write to.</param>
		protected abstract void WriteSchemaXml(XmlWriter writer);

		#endregion
	}
}

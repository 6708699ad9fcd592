/*
 * Describes a web in the deployment model as an XML-serializable element. It holds scalar settings
 * such as template, title, master pages, language, locale and associated group ids, plus child
 * objects for regional settings, navigation, features, role data, properties, lists, fields,
 * content types, folders and files. It can be built empty, from a URL, copied from another
 * element, or captured from a live SPWeb. Each setter calls FailIfFrozen, and children are created
 * on first read while unfrozen. OnFreeze freezes children that have content and drops empty
 * collections, and the web reaches its site through BRIRERELWebElementCollection.
 */
namespace AldaTec.Platform.Deployment.Model
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Xml;
	using System.Xml.Serialization;
	using AldaTec.Common;
	using AldaTec.Diagnostics;
	using SPWeb = Microsoft.SharePoint.SPWeb;

	[Serializable]
	[XmlRoot("Web", Namespace = "http://www.aldatec.example/platform/deployment", IsNullable = false)]
	public class BRIRERELWebElement : BRIRERELAddressableElement
	{
		/// <summary>
		/// Holds the template name and configuration joined by '#'.
		/// </summary>
		private string _template;
		private string _title;
		private string _description;
		private string _masterUrl;
		private string _customMasterUrl;
		private string _welcomePage;
		private string _theme;
		private bool _dependency;
		private int _language;
		private int _locale;
		/// <summary>
		/// Zero means no group was captured, and DefaultValue(0) on the matching properties keeps
		/// such values out of the serialized XML.
		/// </summary>
		private int _associatedOwnerGroupId;
		private int _associatedMemberGroupId;
		private int _associatedVisitorGroupId;
		/// <summary>
		/// Nullable so an unset anonymous state stays distinct from every enum value and is left
		/// out of the XML.
		/// </summary>
		private SPWeb.WebAnonymousState? _anonymousState;

		/// <summary>
		/// Children below are created on demand by their getters and trimmed by OnFreeze.
		/// </summary>
		private BRIRERELRegionalSettingsElement _regionalSettings;
		private BRIRERELNavigationElement _navigation;
		private BRIRERELFeatureElementCollection _features;
		private BRIRERELRoleDefinitionElementCollection _roleDefinitions;
		private BRIRERELRoleAssignmentElementCollection _roleAssignments;
		private BRIRERELPropertyElementCollection _properties;
		private BRIRERELListElementCollection _lists;
		private BRIRERELFieldElementCollection _fields;
		private BRIRERELContentTypeElementCollection _contentTypes;
		private BRIRERELFolderElementCollection _folders;
		private BRIRERELFileElementCollection _files;

		public BRIRERELWebElement()
		{
		}

		public BRIRERELWebElement(string url)
			: base(url)
		{
		}

		/// <summary>
		/// Copies only the scalar settings; every child object starts null and is created on
		/// demand.
		/// </summary>
		internal BRIRERELWebElement(BRIRERELWebElement source)
			: base(source)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			_template = source._template;
			_title = source._title;
			_description = source._description;
			_masterUrl = source._masterUrl;
			_customMasterUrl = source._customMasterUrl;
			_welcomePage = source._welcomePage;
			_theme = source._theme;
			_language = source._language;
			_locale = source._locale;
			_dependency = source._dependency;
			_anonymousState = source._anonymousState;
			_associatedOwnerGroupId = source._associatedOwnerGroupId;
			_associatedMemberGroupId = source._associatedMemberGroupId;
			_associatedVisitorGroupId = source._associatedVisitorGroupId;
		}

		/// <summary>
		/// Captures a live web's own settings and passes its ID and server-relative URL to the
		/// base; no child collections are read from the web.
		/// </summary>
		internal BRIRERELWebElement(SPWeb source)
			: base(source.ID, source.ServerRelativeUrl)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			// Adding a char to a string appends the separator, so template STS with configuration
			// 1 gives "STS#1".
			_template = source.WebTemplate + '#' + source.Configuration;
			_title = source.Title;
			_description = source.Description;
			_masterUrl = source.MasterUrl;
			_customMasterUrl = source.CustomMasterUrl;
			// SPWeb.Language is unsigned and is cast to int here.
			_language = (int)source.Language;
			_locale = source.Locale.LCID;
			_anonymousState = source.AnonymousState;
			// A missing associated group leaves its id at 0.
			if (source.AssociatedOwnerGroup != null)
				_associatedOwnerGroupId = source.AssociatedOwnerGroup.ID;

			if (source.AssociatedMemberGroup != null)
				_associatedMemberGroupId = source.AssociatedMemberGroup.ID;

			if (source.AssociatedVisitorGroup != null)
				_associatedVisitorGroupId = source.AssociatedVisitorGroup.ID;
		}

		#region Properties

		[XmlIgnore]
		public BRIRERELSiteElement ParentSite
		{
			// This assumes the web sits in an BRIRERELWebElementCollection whose parent is an
			// BRIRERELSiteElement. A detached web throws here, and so do IsRootWeb and ParentWebUrl,
			// which depend on it.
			get { return (BRIRERELSiteElement)((BRIRERELWebElementCollection)ParentElement).ParentElement; }
		}

		[XmlAttribute(AttributeName = "template")]
		public string Template
		{
			get { return _template; }
			set { FailIfFrozen(); _template = value; }
		}

		[XmlAttribute(AttributeName = "language")]
		public int Language
		{
			get { return _language; }
			set { FailIfFrozen(); _language = value; }
		}

		[XmlAttribute(AttributeName = "locale")]
		public int Locale
		{
			get { return _locale; }
			set { FailIfFrozen(); _locale = value; }
		}

		[XmlAttribute(AttributeName = "ownerGroup")]
		[DefaultValue(0)]
		public int AssociatedOwnerGroupId
		{
			get { return _associatedOwnerGroupId; }
			set { FailIfFrozen(); _associatedOwnerGroupId = value; }
		}

		[XmlAttribute(AttributeName = "memberGroup")]
		[DefaultValue(0)]
		public int AssociatedMemberGroupId
		{
			get { return _associatedMemberGroupId; }
			set { FailIfFrozen(); _associatedMemberGroupId = value; }
		}

		[XmlAttribute(AttributeName = "visitorGroup")]
		[DefaultValue(0)]
		public int AssociatedVisitorGroupId
		{
			get { return _associatedVisitorGroupId; }
			set { FailIfFrozen(); _associatedVisitorGroupId = value; }
		}

		[XmlAttribute(AttributeName = "dependency")]
		[DefaultValue(false)]
		public bool IsDependency
		{
			get { return _dependency; }
			set { FailIfFrozen(); _dependency = value; }
		}

		[XmlElement(ElementName = "Title")]
		public string Title
		{
			get { return _title; }
			set { FailIfFrozen(); _title = value; }
		}

		[XmlElement(ElementName = "Description")]
		public string Description
		{
			get { return _description; }
			set { FailIfFrozen(); _description = value; }
		}

		[XmlElement(ElementName = "MasterUrl")]
		public string MasterUrl
		{
			get { return _masterUrl; }
			set { FailIfFrozen(); _masterUrl = value; }
		}

		[XmlElement(ElementName = "CustomMasterUrl")]
		public string CustomMasterUrl
		{
			get { return _customMasterUrl; }
			set { FailIfFrozen(); _customMasterUrl = value; }
		}

		[XmlElement(ElementName = "WelcomePage")]
		public string WelcomePage
		{
			get { return _welcomePage; }
			set { FailIfFrozen(); _welcomePage = value; }
		}

		[XmlElement(ElementName = "Theme")]
		public string Theme
		{
			get { return _theme; }
			set { FailIfFrozen(); _theme = value; }
		}

		/// <summary>
		/// This is the XML form of the anonymous state: the enum member name, or null, which leaves
		/// the element out. Enum.Parse here is case-sensitive and also accepts numeric text. An
		/// unknown name throws ArgumentException during deserialization.
		/// </summary>
		[XmlElement(ElementName = "AnonymousState")]
		public string AnonymousStateStr
		{
			get { return _anonymousState.HasValue ? _anonymousState.Value.ToString() : null; }
			set
			{
				FailIfFrozen();
				_anonymousState = value != null ? (SPWeb.WebAnonymousState)Enum.Parse(typeof(SPWeb.WebAnonymousState), value) : (SPWeb.WebAnonymousState?)null;
			}
		}

		/// <summary>
		/// This typed view shares the same field and is excluded from XML, so the state is written
		/// once, through AnonymousStateStr.
		/// </summary>
		[XmlIgnore]
		public SPWeb.WebAnonymousState? AnonymousState
		{
			get { return _anonymousState.HasValue ? _anonymousState.Value : (SPWeb.WebAnonymousState?)null; }
			set { FailIfFrozen(); _anonymousState = value; }
		}

		/// <summary>
		/// A read while unfrozen creates an empty child owned by this web. A getter call alone
		/// therefore makes HasRegionalSettings true, and OnFreeze keeps that child. Once the web is
		/// frozen, a missing child stays null.
		/// </summary>
		[XmlElement(ElementName = "RegionalSettings")]
		public BRIRERELRegionalSettingsElement RegionalSettings
		{
			get
			{
				if (_regionalSettings == null && !IsFrozen)
					_regionalSettings = new BRIRERELRegionalSettingsElement(this, null);

				return _regionalSettings;
			}
			set
			{
				FailIfFrozen();
				// The assigned value is not stored itself; it is passed to a new element parented
				// to this web, so the object held differs from the caller's.
				_regionalSettings = new BRIRERELRegionalSettingsElement(this, value);
			}
		}

		[XmlElement(ElementName = "Navigation")]
		public BRIRERELNavigationElement Navigation
		{
			get
			{
				if (_navigation == null && !IsFrozen)
					_navigation = new BRIRERELNavigationElement(this, null);

				return _navigation;
			}
			set
			{
				FailIfFrozen();
				// As with RegionalSettings, the assigned value is wrapped in a new element
				// parented to this web.
				_navigation = new BRIRERELNavigationElement(this, value);
			}
		}

		/// <summary>
		/// The collections have no setter, so XmlSerializer fills them by reading the getter and
		/// adding items. That works only while the web is unfrozen, because a frozen web may return
		/// null.
		/// </summary>
		[XmlArray(ElementName = "Features")]
		[XmlArrayItem(ElementName = "Feature")]
		public BRIRERELFeatureElementCollection Features
		{
			get
			{
				if (_features == null && !IsFrozen)
					_features = new BRIRERELFeatureElementCollection(this);

				return _features;
			}
		}

		[XmlArray(ElementName = "RoleDefinitions")]
		[XmlArrayItem(ElementName = "RoleDefinition")]
		public BRIRERELRoleDefinitionElementCollection RoleDefinitions
		{
			get
			{
				if (_roleDefinitions == null && !IsFrozen)
					_roleDefinitions = new BRIRERELRoleDefinitionElementCollection(this);

				return _roleDefinitions;
			}
		}

		[XmlArray(ElementName = "RoleAssignments")]
		[XmlArrayItem(ElementName = "RoleAssignment")]
		public BRIRERELRoleAssignmentElementCollection RoleAssignments
		{
			get
			{
				if (_roleAssignments == null && !IsFrozen)
					_roleAssignments = new BRIRERELRoleAssignmentElementCollection(this);

				return _roleAssignments;
			}
		}

		[XmlArray(ElementName = "Properties")]
		[XmlArrayItem(ElementName = "Property")]
		public BRIRERELPropertyElementCollection Properties
		{
			get
			{
				if (_properties == null && !IsFrozen)
					_properties = new BRIRERELPropertyElementCollection(this);

				return _properties;
			}
		}

		[XmlArray(ElementName = "Lists")]
		[XmlArrayItem(ElementName = "List")]
		public BRIRERELListElementCollection Lists
		{
			get
			{
				if (_lists == null && !IsFrozen)
					_lists = new BRIRERELListElementCollection(this);

				return _lists;
			}
		}

		/// <summary>
		/// Each field subtype has its own tag, so the serializer picks the class from the element
		/// name, for example FieldBDC to BRIRERELBusinessDataFieldElement. It writes each item
		/// under the name of its runtime type.
		/// </summary>
		[XmlArray(ElementName = "Fields")]
		[XmlArrayItem(ElementName = "FieldBoolean", Type = typeof(BRIRERELFieldBooleanElement))]
		[XmlArrayItem(ElementName = "FieldChoice", Type = typeof(BRIRERELFieldChoiceElement))]
		[XmlArrayItem(ElementName = "FieldCurrency", Type = typeof(BRIRERELFieldCurrencyElement))]
		[XmlArrayItem(ElementName = "FieldCalculated", Type = typeof(BRIRERELFieldCalculatedElement))]
		[XmlArrayItem(ElementName = "FieldComputed", Type = typeof(BRIRERELFieldComputedElement))]
		[XmlArrayItem(ElementName = "FieldCustom", Type = typeof(BRIRERELFieldCustomElement))]
		[XmlArrayItem(ElementName = "FieldDateTime", Type = typeof(BRIRERELFieldDateTimeElement))]
		[XmlArrayItem(ElementName = "FieldDecimal", Type = typeof(BRIRERELFieldDecimalElement))]
		[XmlArrayItem(ElementName = "FieldGuid", Type = typeof(BRIRERELFieldGuidElement))]
		[XmlArrayItem(ElementName = "FieldInteger", Type = typeof(BRIRERELFieldIntegerElement))]
		[XmlArrayItem(ElementName = "FieldMultiChoice", Type = typeof(BRIRERELFieldMultiChoiceElement))]
		[XmlArrayItem(ElementName = "FieldMultiLineText", Type = typeof(BRIRERELFieldMultiLineTextElement))]
		[XmlArrayItem(ElementName = "FieldNumber", Type = typeof(BRIRERELFieldNumberElement))]
		[XmlArrayItem(ElementName = "FieldLookup", Type = typeof(BRIRERELFieldLookupElement))]
		[XmlArrayItem(ElementName = "FieldText", Type = typeof(BRIRERELFieldTextElement))]
		[XmlArrayItem(ElementName = "FieldUrl", Type = typeof(BRIRERELFieldUrlElement))]
		[XmlArrayItem(ElementName = "FieldUser", Type = typeof(BRIRERELFieldUserElement))]
		[XmlArrayItem(ElementName = "FieldTaxonomy", Type = typeof(BRIRERELTaxonomyFieldElement))]
		[XmlArrayItem(ElementName = "FieldBDC", Type = typeof(BRIRERELBusinessDataFieldElement))]
		public BRIRERELFieldElementCollection Fields
		{
			get
			{
				if (_fields == null && !IsFrozen)
					_fields = new BRIRERELFieldElementCollection(this);

				return _fields;
			}
		}

		[XmlArray(ElementName = "ContentTypes")]
		[XmlArrayItem(ElementName = "ContentType")]
		public BRIRERELContentTypeElementCollection ContentTypes
		{
			get
			{
				if (_contentTypes == null && !IsFrozen)
					_contentTypes = new BRIRERELContentTypeElementCollection(this);

				return _contentTypes;
			}
		}

		[XmlArray(ElementName = "Folders")]
		[XmlArrayItem(ElementName = "Folder")]
		public BRIRERELFolderElementCollection Folders
		{
			get
			{
				if (_folders == null && !IsFrozen)
					_folders = new BRIRERELFolderElementCollection(this);

				return _folders;
			}
		}

		[XmlArray(ElementName = "Files")]
		[XmlArrayItem(ElementName = "File")]
		public BRIRERELFileElementCollection Files
		{
			get
			{
				if (_files == null && !IsFrozen)
					_files = new BRIRERELFileElementCollection(this);

				return _files;
			}
		}

		/// <summary>
		/// Cuts the URL at its last slash: "/sites/a/b" gives "/sites/a", while "/team" gives "",
		/// which becomes "/". The root web returns null. A URL with no slash makes LastIndexOf
		/// return -1, and Substring then throws.
		/// </summary>
		[XmlIgnore]
		public string ParentWebUrl
		{
			get
			{
				if (IsRootWeb)
					return null;

				string parentUrl = Url.Substring(0, Url.LastIndexOf('/'));
				if (parentUrl == "")
					parentUrl = "/";

				return parentUrl;
			}
		}

		[XmlIgnore]
		public bool IsRootWeb
		{
			// The namespace-qualified name is needed because inside this class Url means the
			// inherited property, not the AldaTec.Common Url helper.
			get { return AldaTec.Common.Url.Equals(Url, ParentSite.Url); }
		}

		/// <summary>
		/// These checks read the fields rather than the getters, so checking never creates a child.
		/// Collections count only when non-empty.
		/// </summary>
		[XmlIgnore]
		public bool HasFeatures
		{
			get { return _features != null && _features.Count > 0; }
		}

		[XmlIgnore]
		public bool HasRoleDefinitions
		{
			get { return _roleDefinitions != null && _roleDefinitions.Count > 0; }
		}

		[XmlIgnore]
		public bool HasRoleAssignments
		{
			get { return _roleAssignments != null && _roleAssignments.Count > 0; }
		}

		[XmlIgnore]
		public bool HasProperties
		{
			get { return _properties != null && _properties.Count > 0; }
		}

		[XmlIgnore]
		public bool HasRegionalSettings
		{
			get { return _regionalSettings != null; }
		}

		[XmlIgnore]
		public bool HasNavigation
		{
			get { return _navigation != null; }
		}

		[XmlIgnore]
		public bool HasFields
		{
			get { return _fields != null && _fields.Count > 0; }
		}

		[XmlIgnore]
		public bool HasContentTypes
		{
			get { return _contentTypes != null && _contentTypes.Count > 0; }
		}

		[XmlIgnore]
		public bool HasLists
		{
			get { return _lists != null && _lists.Count > 0; }
		}

		[XmlIgnore]
		public bool HasFolders
		{
			get { return _folders != null && _folders.Count > 0; }
		}

		[XmlIgnore]
		public bool HasFiles
		{
			get { return _files != null && _files.Count > 0; }
		}

		[XmlIgnore]
		public override string ServerUrl
		{
			get { return Url; }
		}
		#endregion

		/// <summary>
		/// Falls back to the last URL segment when the title is null or empty: "/sites/a/docs"
		/// gives "docs". With no slash, pos + 1 is 0 and the whole URL comes back.
		/// </summary>
		public string GetTitleOrUrlName()
		{
			if (!string.IsNullOrEmpty(_title))
				return _title;

			var pos = Url.LastIndexOf('/');
			return Url.Substring(pos + 1);
		}

		/// <summary>
		/// Freezes each child that has content and nulls the rest, so empty collections created by
		/// earlier reads are dropped. Later getters then return null because IsFrozen blocks
		/// re-creation. RegionalSettings and Navigation are kept whenever they exist, even if only
		/// a read created them.
		/// </summary>
		protected override void OnFreeze()
		{
			if (HasRegionalSettings)
				_regionalSettings.Freeze();
			else
				_regionalSettings = null;

			if (HasNavigation)
				_navigation.Freeze();
			else
				_navigation = null;

			if (HasFeatures)
				_features.Freeze();
			else
				_features = null;

			if (HasRoleDefinitions)
				_roleDefinitions.Freeze();
			else
				_roleDefinitions = null;

			if (HasRoleAssignments)
				_roleAssignments.Freeze();
			else
				_roleAssignments = null;

			if (HasProperties)
				_properties.Freeze();
			else
				_properties = null;

			if (HasLists)
				_lists.Freeze();
			else
				_lists = null;

			if (HasFields)
				_fields.Freeze();
			else
				_fields = null;

			if (HasContentTypes)
				_contentTypes.Freeze();
			else
				_contentTypes = null;

			if (HasFolders)
				_folders.Freeze();
			else
				_folders = null;

			if (HasFiles)
				_files.Freeze();
			else
				_files = null;
		}

		/// <summary>
		/// Double dispatch selects the visitor's overload for a web element.
		/// </summary>
		public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
		{
			visitor.Visit(this, context);
		}
	}

	/// <summary>
	/// ParentSite depends on webs being held in this collection type with a BRIRERELSiteElement as
	/// its parent.
	/// </summary>
	[Serializable]
	public class BRIRERELWebElementCollection : DeploymentElementCollection<BRIRERELWebElement>
	{
		internal BRIRERELWebElementCollection()
		{
		}

		internal BRIRERELWebElementCollection(BRIRERELSiteElement parent)
			: base(parent)
		{
		}
	}
}

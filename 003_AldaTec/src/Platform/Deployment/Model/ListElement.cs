using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Security.Cryptography;
using AldaTec.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using AldaTec.Platform.Extensions;

using SPFileSystemObjectType = Microsoft.SharePoint.SPFileSystemObjectType;

namespace AldaTec.Platform.Deployment.Model
{
   /// <summary>
   /// The deployment element for a list in a AldaTec.Platform.Deployment manifest.
   /// </summary>
   [XmlRoot(ElementName = "List", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
   [Serializable]
   public class BRIRERELListElement : BRIRERELAddressableElement
   {

      private Guid _featureId;
      private String _title;
      private String _description;
      private String _primaryField;
      /// <summary>
      /// -1 marks a base type or template that was never set. Only the SPList constructor replaces
      /// it with a real value. BaseTypeId and BaseTemplateId carry no DefaultValue, so -1 is
      /// written to the XML as it stands.
      /// </summary>
      private int _baseType = -1;
      private int _baseTemplate = -1;
      private int _docTemplate;
      private int _majorVersionLimit;
      private Boolean _enableFolderCreation;
      private Boolean _enableContentTypes;
      private Boolean _enableVersioning;
      private Boolean _enableMinorVersions;
      private Boolean _enableModeration;
      private Int32 _minorVersionLimit;
      private Boolean _enableAssignToEmail;
      private Boolean _forceCheckout;
      private Boolean _onQuickLaunch;
      private Int32 _draftVersionVisibility;
      private Boolean _dependency;
      /// <summary>
      /// Collections stay null until a getter first touches them. The Has... properties read these
      /// fields directly, so checking for content never creates a collection.
      /// </summary>
      private BRIRERELPropertyElementCollection _properties;
      private BRIRERELRoleAssignmentElementCollection _roleAssignments;
      private BRIRERELFieldElementCollection _fields;
      private BRIRERELContentTypeElementCollection _contentTypes;
      private BRIRERELListViewElementCollection _views;
      private BRIRERELListItemElementCollection _items;
      private BRIRERELEventReceiverDefinitionCollection _eventReceivers;

      /// <summary>
      /// Initializes a new instance of the BRIRERELListElement class.
      /// </summary>
      public BRIRERELListElement() { }

      /// <summary>
      /// Initializes a new instance of the BRIRERELListElement class with the specified url.
      /// </summary>
      /// <param name="url">The url relative to the site collection.</param>
      public BRIRERELListElement(String url)
         : base(url)
      {
      }

      /// <summary>
      /// Initializes a new instance of the BRIRERELListElement class, copying the specified source.
      /// </summary>
      /// <param name="source">The 'List' element being copied.</param>
      public BRIRERELListElement(BRIRERELListElement source)
         : base(source)
      {
         if (source == null)
            throw new ArgumentNullException("source");

         // Only the scalar settings are copied. Fields, content types, views, items, properties,
         // role assignments and event receivers start empty in the copy.
         _featureId = source._featureId;
         _title = source._title;
         _description = source._description;
         _primaryField = source._primaryField;
         _baseType = source._baseType;
         _baseTemplate = source._baseTemplate;
         _docTemplate = source._docTemplate;
         _majorVersionLimit = source._majorVersionLimit;
         _minorVersionLimit = source._minorVersionLimit;
         _enableFolderCreation = source._enableFolderCreation;
         _enableContentTypes = source._enableContentTypes;
         _enableVersioning = source._enableVersioning;
         _enableMinorVersions = source._enableMinorVersions;
         _enableModeration = source._enableModeration;
         _enableAssignToEmail = source._enableAssignToEmail;
         _forceCheckout = source._forceCheckout;
         _onQuickLaunch = source._onQuickLaunch;
         _draftVersionVisibility = source._draftVersionVisibility;
         _dependency = source._dependency;
      }

      /// <summary>
      /// Initializes a new instance of the BRIRERELListElement class.
      /// </summary>
      /// <param name="source">The list being copied.</param>
      public BRIRERELListElement(SPList source)
         : base(source.ID, source.RootFolder.Url)
      {

         if (source == null)
            throw new ArgumentNullException("source");

         // Settings are read from the live list. The element's id and url come from the list ID
         // and its root folder url through the base constructor.
         _featureId = source.TemplateFeatureId;
         _title = source.Title;
         _description = source.Description;
         _baseType = (int)source.BaseType;
         _baseTemplate = (int) source.BaseTemplate;
         _majorVersionLimit = source.MajorVersionLimit;
         // MajorWithMinorVersionsLimit is the number of major versions that keep their drafts.
         // Here it is stored under the minor version limit name and attribute.
         _minorVersionLimit = source.MajorWithMinorVersionsLimit;
         _enableFolderCreation = source.EnableFolderCreation;
         _enableContentTypes = source.ContentTypesEnabled;
         _enableVersioning = source.EnableVersioning;
         _enableMinorVersions = source.EnableMinorVersions;
         _enableModeration = source.EnableModeration;
         _enableAssignToEmail = source.EnableAssignToEmail;
         _forceCheckout = source.ForceCheckout;
         _onQuickLaunch = source.OnQuickLaunch;
         // The enum is kept as its integer value, so the XML attribute holds a number rather than
         // a name.
         _draftVersionVisibility = (Int32)source.DraftVersionVisibility;
      }

      /// <summary>
      /// Gets or sets the list deployment identifier (i.e. base type key)
      /// </summary>
      [XmlAttribute(AttributeName = "baseType")]
      public int BaseTypeId
      {
         // There is no DefaultValue here, so the attribute is always written, including the -1
         // "not set" value.
         get
         {
            return _baseType;
         }

         set
         {
            // Every setter calls FailIfFrozen before assigning. Keep that order in new properties
            // so the frozen check runs ahead of the write.
            FailIfFrozen();
            _baseType = value;
         }
      }

      /// <summary>
      /// Gets or sets the list deployment identifier (i.e. base template key)
      /// </summary>
      [XmlAttribute(AttributeName = "baseTemplate")]
      public int BaseTemplateId
      {
         get
         {
            return _baseTemplate;
         }

         set
         {
            FailIfFrozen();
            _baseTemplate = value;
         }
      }


      /// <summary>
      /// Gets or sets the list document template.
      /// </summary>
      [DefaultValue(0)]
      [XmlAttribute(AttributeName = "docTemplate")]
      public int DocTemplateId
      {

         // With DefaultValue(0), XmlSerializer leaves docTemplate out when it is 0, and a missing
         // attribute reads back as the field's default of 0. The same holds for the other
         // DefaultValue(0) and DefaultValue(false) properties in this class.
         get
         {
            return this._docTemplate;
         }

         set
         {
            FailIfFrozen();
            _docTemplate = value;
         }

      }

      /// <summary>
      /// Gets or sets the deployment identifier (i.e. unique feature reference) for the list.
      /// </summary>
      [XmlAttribute(AttributeName = "featureId")]
      public Guid FeatureId
      {

         get
         {
            return this._featureId;
         }

         set
         {
            FailIfFrozen();
            this._featureId = value;
         }

      }

      /// <summary>
      /// Gets or sets the major version limit.
      /// </summary>
      [DefaultValue(0)]
      [XmlAttribute(AttributeName = "majorVersionLimit")]
      public int MajorVersionLimit
      {

         get
         {
            return _majorVersionLimit;
         }

         set
         {
            FailIfFrozen();
            _majorVersionLimit = value;
         }

      }

      /// <summary>
      /// Gets or sets the minor version limit.
      /// </summary>
      [DefaultValue(0)]
      [XmlAttribute(AttributeName = "minorVersionLimit")]
      public int MinorVersionLimit
      {

         get
         {
            return _minorVersionLimit;
         }

         set
         {
            FailIfFrozen();
            this._minorVersionLimit = value;
         }

      }

      /// <summary>
      /// Gets or sets the list draft version visibility option.
      /// </summary>
      [DefaultValue(0)]
      [XmlAttribute(AttributeName = "draftVersionVisibility")]
      public int DraftVersionVisibility
      {
         get
         {
            return this._draftVersionVisibility;
         }

         set
         {
            FailIfFrozen();
            this._draftVersionVisibility = value;
         }
      }

      /// <summary>
      /// Gets or sets whether folder creation is enabled on the list.
      /// </summary>
      [DefaultValue(false)]
      [XmlAttribute(AttributeName = "enableFolderCreation")]
      public Boolean EnableFolderCreation
      {

         get
         {
            return this._enableFolderCreation;
         }

         set
         {
            FailIfFrozen();
            this._enableFolderCreation = value;
         }
      }

      /// <summary>
      /// Gets or sets whether content types are enabled on the list.
      /// </summary>
      [DefaultValue(false)]
      [XmlAttribute(AttributeName = "enableContentTypes")]
      public Boolean EnableContentTypes
      {

         get
         {
            return this._enableContentTypes;
         }

         set
         {
            FailIfFrozen();
            this._enableContentTypes = value;
         }
      }

      /// <summary>
      /// Gets or sets whether versioning is enabled on the list.
      /// </summary>
      [DefaultValue(false)]
      [XmlAttribute(AttributeName = "enableVersioning")]
      public Boolean EnableVersioning
      {

         get
         {
            return this._enableVersioning;
         }

         set
         {
            FailIfFrozen();
            this._enableVersioning = value;
         }
      }

      /// <summary>
      /// Gets or sets whether minor versions are enabled on the list.
      /// </summary>
      [DefaultValue(false)]
      [XmlAttribute(AttributeName = "enableMinorVersions")]
      public Boolean EnableMinorVersions
      {

         get
         {
            return this._enableMinorVersions;
         }

         set
         {
            FailIfFrozen();
            this._enableMinorVersions = value;
         }
      }

      /// <summary>
      /// Gets or sets whether moderation is enabled on the list.
      /// </summary>
      [DefaultValue(false)]
      [XmlAttribute(AttributeName = "enableModeration")]
      public Boolean EnableModeration
      {

         get
         {
            return this._enableModeration;
         }

         set
         {
            FailIfFrozen();
            this._enableModeration = value;
         }
      }

      /// <summary>
      /// Gets or sets whether assign to email is enabled on the list.
      /// </summary>
      [DefaultValue(false)]
      [XmlAttribute(AttributeName = "enableAssignToEmail")]
      public Boolean EnableAssignToEmail
      {

         get
         {
            return this._enableAssignToEmail;
         }

         set
         {
            FailIfFrozen();
            this._enableAssignToEmail = value;
         }
      }

      /// <summary>
      /// Gets or sets whether checkout is forced on the list.
      /// </summary>
      [DefaultValue(false)]
      [XmlAttribute(AttributeName = "forceCheckout")]
      public Boolean ForceCheckout
      {

         get
         {
            return this._forceCheckout;
         }

         set
         {
            FailIfFrozen();
            this._forceCheckout = value;
         }
      }

      /// <summary>
      /// Gets or sets whether the list will appear on the quicklaunch bar.
      /// </summary>
      [DefaultValue(false)]
      [XmlAttribute(AttributeName = "onQuickLaunch")]
      public Boolean OnQuickLaunch
      {

         get
         {
            return this._onQuickLaunch;
         }

         set
         {
            FailIfFrozen();
            this._onQuickLaunch = value;
         }
      }

      /// <summary>
      /// Gets or sets whether the list is a dependency rather than an incremental list.
      /// </summary>
      [DefaultValue(false)]
      [XmlAttribute(AttributeName = "dependency")]
      public bool IsDependency
      {
         get
         {
            return this._dependency;
         }

         set
         {
            FailIfFrozen();
            this._dependency = value;
         }
      }


      /// <summary>
      /// Gets or sets the display title.
      /// </summary>
      [XmlElement(ElementName = "Title")]
      public String Title
      {

         get
         {
            return this._title;
         }

         set
         {
            FailIfFrozen();
            this._title = value;
         }

      }

      /// <summary>
      /// Gets or sets the description.
      /// </summary>
      [XmlElement(ElementName = "Description")]
      public String Description
      {

         get
         {
            return this._description;
         }

         set
         {
            FailIfFrozen();
            this._description = value;
         }

      }

      /// <summary>
      /// Gets or sets the primary field.
      /// </summary>
      [XmlElement(ElementName = "PrimaryField")]
      public String PrimaryField
      {

         get
         {
            return this._primaryField;
         }

         set
         {
            FailIfFrozen();
            this._primaryField = value;
         }

      }

      /// <summary>
      /// Gets a collection of role assignment differences for this list.
      /// </summary>
      [XmlArray(ElementName = "RoleAssignments")]
      [XmlArrayItem(ElementName = "RoleAssignment")]
      public BRIRERELRoleAssignmentElementCollection RoleAssignments
      {
         get
         {
            // The collection is created on first access, but only while the element is not frozen.
            // OnFreeze drops an empty collection, so on a frozen list this returns null.
            // XmlSerializer adds deserialized entries to whatever instance this getter returns.
            if (_roleAssignments == null && !IsFrozen)
            {
               _roleAssignments = new BRIRERELRoleAssignmentElementCollection(this);
            }
            return _roleAssignments;
         }
      }

      /// <summary>
      /// Gets a collection of fields being deployed to the list.
      /// </summary>
      [XmlArray(ElementName = "Fields")]
      [XmlArrayItem(ElementName = "FieldNumber", Type = typeof(BRIRERELFieldNumberElement))]
      [XmlArrayItem(ElementName = "FieldInteger", Type = typeof(BRIRERELFieldIntegerElement))]
      [XmlArrayItem(ElementName = "FieldGuid", Type = typeof(BRIRERELFieldGuidElement))]
      [XmlArrayItem(ElementName = "FieldDateTime", Type = typeof(BRIRERELFieldDateTimeElement))]
      [XmlArrayItem(ElementName = "FieldMultiChoice", Type = typeof(BRIRERELFieldMultiChoiceElement))]
      [XmlArrayItem(ElementName = "FieldMultiLineText", Type = typeof(BRIRERELFieldMultiLineTextElement))]
      [XmlArrayItem(ElementName = "FieldText", Type = typeof(BRIRERELFieldTextElement))]
      [XmlArrayItem(ElementName = "FieldCalculated", Type = typeof(BRIRERELFieldCalculatedElement))]
      [XmlArrayItem(ElementName = "FieldBoolean", Type = typeof(BRIRERELFieldBooleanElement))]
      [XmlArrayItem(ElementName = "FieldChoice", Type = typeof(BRIRERELFieldChoiceElement))]
      [XmlArrayItem(ElementName = "FieldDecimal", Type = typeof(BRIRERELFieldDecimalElement))]
      [XmlArrayItem(ElementName = "FieldCurrency", Type = typeof(BRIRERELFieldCurrencyElement))]
      [XmlArrayItem(ElementName = "FieldComputed", Type = typeof(BRIRERELFieldComputedElement))]
      [XmlArrayItem(ElementName = "FieldUser", Type = typeof(BRIRERELFieldUserElement))]
      [XmlArrayItem(ElementName = "FieldCustom", Type = typeof(BRIRERELFieldCustomElement))]
      [XmlArrayItem(ElementName = "FieldBDC", Type = typeof(BRIRERELBusinessDataFieldElement))]
      [XmlArrayItem(ElementName = "FieldTaxonomy", Type = typeof(BRIRERELTaxonomyFieldElement))]
      [XmlArrayItem(ElementName = "FieldLookup", Type = typeof(BRIRERELFieldLookupElement))]
      [XmlArrayItem(ElementName = "FieldUrl", Type = typeof(BRIRERELFieldUrlElement))]
      public BRIRERELFieldElementCollection Fields
      {
         get
         {
            // Each XmlArrayItem ties one element name to one field element type. A new field type
            // needs its own entry here, or XmlSerializer cannot write or read it under a name of
            // its own.
            if (_fields == null && !IsFrozen)
            {
               _fields = new BRIRERELFieldElementCollection(this);
            }
            return _fields;
         }
      }

      /// <summary>
      /// Gets a collection of content types being deployed to the list.
      /// </summary>
      [XmlArray(ElementName = "ContentTypes")]
      [XmlArrayItem(ElementName = "ContentType")]
      public BRIRERELContentTypeElementCollection ContentTypes
      {
         get
         {
            if (_contentTypes == null && !IsFrozen)
            {
               _contentTypes = new BRIRERELContentTypeElementCollection(this);
            }
            return _contentTypes;
         }
      }

      /// <summary>
      /// Gets a collection of views being deployed to the list.
      /// </summary>
      [XmlArray(ElementName = "Views")]
      [XmlArrayItem(ElementName = "View")]
      public BRIRERELListViewElementCollection Views
      {
         get
         {
            if (_views == null && !IsFrozen)
            {
               _views = new BRIRERELListViewElementCollection(this);
            }
            return _views;
         }

      }

      /// <summary>
      /// Gets a collection of items being deployed to the list.
      /// </summary>
      [XmlArray(ElementName = "Items")]
      [XmlArrayItem(ElementName = "Item")]
      public BRIRERELListItemElementCollection Items
      {
         get
         {
            if (_items == null && !IsFrozen)
            {
               _items = new BRIRERELListItemElementCollection(this);
            }
            return _items;
         }
      }

      /// <summary>
      /// Gets the collection of BRIRERELPropertyElement objects that represent the 
      /// properties that have been defined for the list.
      /// </summary>
      [XmlArray(ElementName = "Properties")]
      [XmlArrayItem(ElementName = "Property")]
      public BRIRERELPropertyElementCollection Properties
      {
         get
         {
            if (_properties == null && !IsFrozen)
            {
               _properties = new BRIRERELPropertyElementCollection(this);
            }
            return _properties;
         }
      }

      /// <summary>
      /// Gets a collection of event receivers being deployed to the list.
      /// </summary>
      [XmlArray(ElementName = "EventReceivers")]
      [XmlArrayItem(ElementName = "EventReceiver")]
      public BRIRERELEventReceiverDefinitionCollection EventReceivers
      {
         get
         {
            if (_eventReceivers == null && !IsFrozen)
            {
               _eventReceivers = new BRIRERELEventReceiverDefinitionCollection(this);
            }
            return _eventReceivers;
         }
      }

      /// <summary>
      /// Gets the parent element for this list (i.e. the web).
      /// </summary>
      [XmlIgnore]
      public BRIRERELWebElement ParentWeb
      {
         get
         {
            // This assumes the list sits in a BRIRERELListElementCollection whose parent is a web. A
            // list outside such a collection fails the cast or hits a null parent.
            return (BRIRERELWebElement)((BRIRERELListElementCollection)ParentElement).ParentElement;
         }
      }

      /// <summary>
      /// Gets whether there are role assignment differences to deploy.
      /// </summary>
      [XmlIgnore]
      public Boolean HasRoleAssignments
      {
         get
         {
            // Reads the field rather than the property, so asking never creates an empty
            // collection.
            return (this._roleAssignments != null && this._roleAssignments.Count > 0);
         }
      }

      /// <summary>
      /// Gets whether there are fields to deploy.
      /// </summary>
      [XmlIgnore]
      public Boolean HasFields
      {
         get
         {
            return (this._fields != null && this._fields.Count > 0);
         }
      }

      /// <summary>
      /// Gets whether there are content types to deploy.
      /// </summary>
      [XmlIgnore]
      public Boolean HasContentTypes
      {
         get
         {
            return (this._contentTypes != null && this._contentTypes.Count > 0);
         }
      }

      /// <summary>
      /// Gets whether there are views to deploy.
      /// </summary>
      [XmlIgnore]
      public Boolean HasViews
      {
         get
         {
            return (this._views != null && this._views.Count > 0);
         }
      }

      /// <summary>
      /// Gets whether there are items to deploy.
      /// </summary>
      [XmlIgnore]
      public Boolean HasItems
      {
         get
         {
            return (this._items != null && this._items.Count > 0);
         }
      }

      /// <summary>
      /// Gets whether there are properties to deploy.
      /// </summary>
      [XmlIgnore]
      public Boolean HasProperties
      {

         get
         {
            return (this._properties != null && this._properties.Count > 0);
         }

      }

      /// <summary>
      /// Gets whether there are event receivers to deploy.
      /// </summary>
      [XmlIgnore]
      public Boolean HasEventReceivers
      {
         get
         {
            return (this._eventReceivers != null && this._eventReceivers.Count > 0);
         }
      }


      [XmlIgnore]
      public override String ServerUrl
      { 
         get
         {
            // The server-relative address is built from the parent web's address plus this list's
            // url, so a parent web is required.
            return AldaTec.Common.Url.Combine(ParentWeb.ServerUrl, Url);
         }
      }

      public BRIRERELListItemElement GetItem(int id)
      {

         // Returns null when no items collection exists yet, and does not create one.
         if (_items == null)
            return null;

         return _items.GetItem(id);

      }

      public BRIRERELListItemElement GetItem(Guid id)
      {

         if (_items == null)
            return null;

         return _items[id];

      }

      public BRIRERELListItemElement GetItem(String url)
      {

         if (_items == null)
            return null;

         return _items.GetItem(url);

      }

      /// <summary>
      /// Builds source-to-target url patterns for moving this list's content into targetFolderUrl.
      /// Every mapping shares one target, targetFolderUrl combined with "**". Root elements outside
      /// this list's server url add nothing.
      /// </summary>
      public BRIRERELUrlMappingCollection GetUrlMappings(String targetFolderUrl)
      {
         BRIRERELDeploymentManifest deploymentManifest = Manifest;
         BRIRERELWebElement targetParentWeb = ParentWeb;
         BRIRERELUrlMappingCollection urlMappings = new BRIRERELUrlMappingCollection();
         String currentServerUrl = this.ServerUrl;
         String urlMapping = AldaTec.Common.Url.Combine(targetFolderUrl, "**");

         foreach (BRIRERELRootElement rootElement in deploymentManifest.RootElements)
         {
            // A prefix match against this list's server address, ignoring case.
            if (rootElement.Url.StartsWith(currentServerUrl, StringComparison.OrdinalIgnoreCase))
            {
               String sourceMapping = null;

               if (rootElement.Type == BRIRERELObjectType.List)
               {
                  // A list root maps everything beneath it.
                  sourceMapping = AldaTec.Common.Url.Combine(rootElement.Url, "**");
               }
               else if (rootElement.Type == BRIRERELObjectType.Folder && deploymentManifest.GetFolder(rootElement.Url) == null)
               {
                  // A folder root that the manifest does not hold as a folder element maps its
                  // whole subtree.
                  sourceMapping = AldaTec.Common.Url.Combine(rootElement.Url, "**");
               }
               else
               {
                  // Any other root maps its containing folder. For example,
                  // "/sites/a/Docs/f/b.docx" gives "/sites/a/Docs/f". A url with no '/' has no
                  // containing folder and is skipped.
                  Int32 i = rootElement.Url.LastIndexOf('/');
                  if (i == -1)
                     continue;

                  String folderUrl = rootElement.Url.Substring(0, i);
                  // No mapping is added when the containing folder is itself in the manifest.
                  if (deploymentManifest.GetFolder(folderUrl) == null)
                  {
                     sourceMapping = AldaTec.Common.Url.Combine(folderUrl, "**");
                  }
               }

               // Roots that matched no case above leave sourceMapping null and add nothing.
               if (sourceMapping != null)
               {
                  urlMappings.Add(sourceMapping, urlMapping);
               }

            }
         }

         return urlMappings;
      }

      /// <summary>
      /// Each non-empty collection is frozen and each empty one is dropped. Once frozen, the
      /// getters no longer create collections, so a dropped collection stays null and XmlSerializer
      /// leaves its element out.
      /// </summary>
      protected override void OnFreeze()
      {

         // Role Assignments
         if (HasRoleAssignments)
            this._roleAssignments.Freeze();
         else
            this._roleAssignments = null;

         // Fields
         if (HasFields)
            this._fields.Freeze();
         else
            this._fields = null;

         // Content Types
         if (HasContentTypes)
            this._contentTypes.Freeze();
         else
            this._contentTypes = null;

         // Views
         if (HasViews)
            this._views.Freeze();
         else
            this._views = null;

         // Items
         if (HasItems)
            this._items.Freeze();
         else
            this._items = null;

         // Properties
         if (HasProperties)
            this._properties.Freeze();
         else
            this._properties = null;

         // Event Receivers
         if (HasEventReceivers)
            this._eventReceivers.Freeze();
         else
            this._eventReceivers = null;

      }


      /// <summary>
      /// Passing this with its static type selects the BRIRERELListElement overload of Visit.
      /// </summary>
      public override void Accept(ISPPDeploymentElementVisitor visitor, Object context)
      {
         visitor.Visit(this, context);
      }
   }


   /// <summary>
   /// The strongly typed collection containing BRIRERELListElement objects.
   /// </summary>
   [Serializable]
   public class BRIRERELListElementCollection : DeploymentElementCollection<BRIRERELListElement>
   {
      internal BRIRERELListElementCollection() { }
      /// <summary>
      /// Lists are owned by a web element, which becomes the collection's parent.
      /// </summary>
      internal BRIRERELListElementCollection(BRIRERELWebElement parentElement)
         : base(parentElement)
      {
      }
   }

}

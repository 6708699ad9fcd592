#region Import namespaces

using System;
using System.Xml.Serialization;
using AldaTec.Platform.Configuration;
using AldaTec.Platform.Deployment.Model;

#endregion

namespace AldaTec.Platform.Deployment
{
    /// <summary>
    ///   Represents the supplied settings used to import SharePoint objects.
    ///   Keep alphabetically sorted and mimic the order of the properties in the XSD.
    /// </summary>
    [Serializable]
    [XmlRoot("ImportSettings", Namespace = "http://www.vendor.example/platform/deployment", IsNullable = false)]
    public class BRIRERELImportSettings : BRIRERELDeploymentSettings
    {
        #region Private Instance Variables

        /// <summary>
        ///   Include user information or replace references to SharePoint users and
        ///   SharePoint groups with the fallback user. Default = All
        /// </summary>
        private BRIRERELIncludeUserInfo _includeUserInfo = BRIRERELIncludeUserInfo.All;

        /// <summary>
        ///   Specify all SharePoint objects that should be overwritten during import.
        /// </summary>
        private BRIRERELDeploymentElements _overwriteElements;

        /// <summary>
        ///   A collection of SharePoint objects that should be imported.
        /// </summary>
        private BRIRERELImportObjectCollection _importObjects;

        /// <summary>
        ///   A collection of URL mappings for this Import Job. The URL mapping specify how to transfer
        ///   a source URL to a destination URL if the URL is not in the target site.
        /// </summary>
        private BRIRERELUrlMappingCollection _urlMappings;

        /// <summary>
        ///   A collection of content type mappings for this Import Job. The content type mappings specify how to map
        ///   a source SharePoint object content type to a destination SharePoint object content type.
        /// </summary>
        private BRIRERELContentTypeMappingCollection _contentTypeMappings;

        /// <summary>
        ///   A collection of field mappings for this Import Job. The field mappings specify how to transfer
        ///   a source field value to a destination field value.
        /// </summary>
        private BRIRERELFieldMappingCollection _fieldMappings;

        /// <summary>
        ///   A collection of field values that should be updated for all objects being imported.
        /// </summary>
        private BRIRERELFieldValueElementCollection _defaultFieldValues;

        /// <summary>
        ///   Specify that new document versions should be created for existing files if
        ///   the source and destination file sizes differ.
        /// </summary>
        private bool _addExistingFilesAsNewVersion;

        /// <summary>
        ///   Specify that the document ID settings on the receiving server should not be overwritten by this solution.
        /// </summary>
        private bool _preserveDocumentIds;

        /// <summary>
        ///   Specify that moderation status should be preserved. Only published items are transferred.
        /// </summary>
        private bool _preserveModerationStatus;

        /// <summary>
        ///   Specify that record status should be preserved. Only held or declared records are transferred.
        /// </summary>
        private bool _preserveRecordStatus;

        /// <summary>
        ///   Specify that all document URLs in site pages must be scanned, special handling for certain HTML tags and
        ///   attribute assignments . Please note current design is optimized for mapping hundreds of URLs to be
        ///   transferred. Enabling this functionality overrides other settings for optimal performance.
        /// </summary>
        private bool _mapUrls;

        /// <summary>
        ///     Specify the user to use for all users and groups that will be imported. This user will also be used to overwrite the Modified By 
        ///     and Created By columns.
        /// </summary>
        private string _fallbackUser;

        #endregion

        #region Construction

        /// <summary>
        ///   Creates a new instance of BRIRERELImportSettings
        /// </summary>
        public BRIRERELImportSettings()
        {
#pragma warning disable 612
            // Names ending in '*' appear to act as prefixes, covering families of system
            // properties rather than single names.
            this.ExcludeProperties.Add("IconOverlay");
            this.ExcludeProperties.Add("vti_*");
            this.ExcludeProperties.Add("_vti_*");
            this.ExcludeProperties.Add("ecm_*");
            this.ExcludeProperties.Add("_dlc_*");

            // URL specific properties that are not useful to transfer between site collections
            this.ExcludeProperties.Add("IsMyDocuments");
            // These names are tied to the source site collection, so copying them to another one
            // would carry wrong values.
            this.ExcludeProperties.Add("PublishingPageLayout");
#pragma warning restore 612
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///   Include user information or replace references to SharePoint users and
        ///   SharePoint groups with the fallback user. Default = All
        /// </summary>
        [XmlElement(ElementName = "IncludeUserInfo")]
        public BRIRERELIncludeUserInfo IncludeUserInfo
        {
            // Defaults to All, so user references are kept unless a fallback is asked for.
            get { return this._includeUserInfo; }
            set
            {
                this.FailIfFrozen();
                this._includeUserInfo = value;
            }
        }

        /// <summary>
        ///   Specify all SharePoint objects that should be overwritten during import.
        /// </summary>
        [XmlElement(ElementName = "OverwriteElements")]
        public BRIRERELDeploymentElements OverwriteElements
        {
            get { return this._overwriteElements; }
            set
            {
                this.FailIfFrozen();
                this._overwriteElements = value;
            }
        }

        /// <summary>
        ///     Specify the user to use for all users and groups that will be imported. This user will also be used to overwrite the Modified By 
        ///     and Created By columns.
        /// </summary>
        [XmlElement(ElementName = "FallbackUser")]
        public string FallbackUser
        {
            // May be null; nothing here checks that the user exists on the target.
            get { return this._fallbackUser; }
            set
            {
                this.FailIfFrozen();
                this._fallbackUser = value;
            }
        }
        
        /// <summary>
        ///   Specify that new document versions should be created for existing files if
        ///   the source and destination file sizes differ.
        /// </summary>
        [XmlElement(ElementName = "AddExistingFilesAsNewVersion")]
        public bool AddExistingFilesAsNewVersion
        {
            get { return this._addExistingFilesAsNewVersion; }
            set
            {
                this.FailIfFrozen();
                this._addExistingFilesAsNewVersion = value;
            }
        }

        /// <summary>
        ///   Specify that the document ID settings on the receiving server should not be overwritten by this solution.
        /// </summary>
        [XmlElement(ElementName = "PreserveDocumentIds")]
        public bool PreserveDocumentIds
        {
            get { return this._preserveDocumentIds; }
            set
            {
                this.FailIfFrozen();
                this._preserveDocumentIds = value;
            }
        }

        /// <summary>
        ///   Specify that moderation status should be preserved. Only published items are transferred.
        /// </summary>
        [XmlElement(ElementName = "PreserveModerationStatus")]
        public bool PreserveModerationStatus
        {
            get { return this._preserveModerationStatus; }
            set
            {
                this.FailIfFrozen();
                this._preserveModerationStatus = value;
            }
        }

        /// <summary>
        ///   Specify that record status should be preserved. Only held or declared records are transferred.
        /// </summary>
        [XmlElement(ElementName = "PreserveRecordStatus")]
        public bool PreserveRecordStatus
        {
            get { return this._preserveRecordStatus; }
            set
            {
                this.FailIfFrozen();
                this._preserveRecordStatus = value;
            }
        }

        /// <summary>
        ///   Specify that all document URLs in site pages must be scanned, special handling for certain HTML tags and
        ///   attribute assignments . Please note current design is optimized for mapping hundreds of URLs to be
        ///   transferred. Enabling this functionality overrides other settings for optimal performance.
        /// </summary>
        [XmlElement(ElementName = "MapUrls")]
        public bool MapUrls
        {
            // MapUrls only stores the flag here; what it turns on is decided by the code that
            // reads it.
            get { return this._mapUrls; }
            set
            {
                this.FailIfFrozen();
                this._mapUrls = value;
            }
        }

        /// <summary>
        ///   A collection of SharePoint objects that should be imported.
        /// </summary>
        [XmlArray(ElementName = "ImportObjects")]
        [XmlArrayItem(ElementName = "ImportObject")]
        public BRIRERELImportObjectCollection ImportObjects
        {
            get
            {
                // Collections are created on first read while unfrozen, so callers can add to them
                // straight away. Once frozen, an empty collection has been set to null and this
                // getter returns null.
                if (this._importObjects == null && this.IsFrozen == false)
                {
                    this._importObjects = new BRIRERELImportObjectCollection(this);
                }
                return this._importObjects;
            }
        }

        /// <summary>
        ///   A collection of URL mappings for this Import Job. The URL mapping specify how to transfer
        ///   a source URL to a destination URL if the URL is not in the target site.
        /// </summary>
        [XmlArray(ElementName = "UrlMappings")]
        [XmlArrayItem(ElementName = "UrlMapping")]
        public BRIRERELUrlMappingCollection UrlMappings
        {
            get
            {
                // Same lazy creation as ImportObjects; after freezing, a caller must allow for
                // null.
                if (this._urlMappings == null && this.IsFrozen == false)
                {
                    this._urlMappings = new BRIRERELUrlMappingCollection(this);
                }
                return this._urlMappings;
            }
        }

        /// <summary>
        ///   A collection of content type mappings for this Import Job. The content type mappings specify how to map
        ///   a source SharePoint object content type to a destination SharePoint object content type.
        /// </summary>
        [XmlArray(ElementName = "ContentTypeMappings")]
        [XmlArrayItem(ElementName = "ContentTypeMapping")]
        public BRIRERELContentTypeMappingCollection ContentTypeMappings
        {
            get
            {
                if (this._contentTypeMappings == null && this.IsFrozen == false)
                {
                    this._contentTypeMappings = new BRIRERELContentTypeMappingCollection(this);
                }
                return this._contentTypeMappings;
            }
        }

        /// <summary>
        ///   A collection of field mappings for this Import Job. The field mappings specify how to transfer
        ///   a source field value to a destination field value.
        /// </summary>
        [XmlArray(ElementName = "FieldMappings")]
        [XmlArrayItem(ElementName = "FieldMapping")]
        public BRIRERELFieldMappingCollection FieldMappings
        {
            get
            {
                if (this._fieldMappings == null && this.IsFrozen == false)
                {
                    this._fieldMappings = new BRIRERELFieldMappingCollection(this);
                }
                return this._fieldMappings;
            }
        }

        /// <summary>
        ///   A collection of field values that should be updated for all objects being imported.
        /// </summary>
        [XmlArray(ElementName = "DefaultFieldValues")]
        [XmlArrayItem(ElementName = "Field")]
        public BRIRERELFieldValueElementCollection DefaultFieldValues
        {
            get
            {
                if (this._defaultFieldValues == null && this.IsFrozen == false)
                {
                    // Unlike the other collections, this one is created without the settings as
                    // its parent.
                    this._defaultFieldValues = new BRIRERELFieldValueElementCollection();
                }
                return this._defaultFieldValues;
            }
        }

        /// <summary>
        ///   Identifies that an import list has been created.
        /// </summary>
        public bool HasImportObjects
        {
            // The Has* properties read the fields directly so that checking never creates an empty
            // collection.
            get { return this._importObjects != null && this._importObjects.Count > 0; }
        }

        /// <summary>
        ///   Identifies that a url mapping list has been created.
        /// </summary>
        public bool HasUrlMappings
        {
            get { return this._urlMappings != null && this._urlMappings.Count > 0; }
        }

        /// <summary>
        ///   Identifies that a content type mapping list has been created.
        /// </summary>
        public bool HasContentTypeMappings
        {
            get { return this._contentTypeMappings != null && this._contentTypeMappings.Count > 0; }
        }

        /// <summary>
        ///   Identifies that a field mapping list has been created.
        /// </summary>
        public bool HasFieldMappings
        {
            get { return this._fieldMappings != null && this._fieldMappings.Count > 0; }
        }

        /// <summary>
        ///   Identifies that a default field value collection has been created.
        /// </summary>
        public bool HasDefaultFieldValues
        {
            get { return this._defaultFieldValues != null && this._defaultFieldValues.Count > 0; }
        }
        #endregion

        #region Public Overrides

        /// <summary>
        ///   Determine whether a metadata element or a system property should be excluded from the list of
        ///   elements or properties being deployed.
        /// </summary>
        /// <param name="name">Element or property name to validate.</param>
        /// <param name="value">Element or property value to validate.</param>
        /// <returns>true if the element or property should be exlcuded. Otherwise false.</returns>
        public override bool ExcludeProperty(string name, object value)
        {
            // Exclude wrong URLs from new SharePoint 2010 pages
            if (value != null && value.ToString().IndexOf("/wrkstat.aspx?", StringComparison.OrdinalIgnoreCase) > 0)
                return true;

            // The URL filter above runs first; every other name is decided by the base rules,
            // including ExcludeProperties.
            return base.ExcludeProperty(name, value);
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///   Validate whether deployment settings are properly set.
        /// </summary>
        public override void Validate()
        {
            // Base checks run first, so their errors are reported before the WebApplicationUrl
            // check.
            base.Validate();

            // Validate that a source has been specified
            if (String.IsNullOrEmpty(this.WebApplicationUrl))
            {
                const string message =
                    "The required property BRIRERELImportSettings.WebApplicationUrl is not specified. " +
                    "Specify the absolute URL of the SharePoint Web Application to import the SharePoint objects to.";
                // This throws BRIRERELExportException, not BRIRERELImportException, so callers catching only
                // the import type will not catch it.
                throw new BRIRERELExportException(message);
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        ///   When overridded in a derived class, it contains code that executes the freeze operation 
        ///   for the derived object.
        /// </summary>
        protected override void OnFreeze()
        {
            // Collections with entries are frozen and empty ones are dropped, so a frozen settings
            // object holds either a non-empty read-only collection or null.
            base.OnFreeze();

            if (this.HasImportObjects) this._importObjects.Freeze();
            else this._importObjects = null;

            if (this.HasUrlMappings) this._urlMappings.Freeze();
            else this._urlMappings = null;

            if (this.HasContentTypeMappings) this._contentTypeMappings.Freeze();
            else this._contentTypeMappings = null;

            if (this.HasFieldMappings) this._fieldMappings.Freeze();
            else this._fieldMappings = null;

            if (this.HasDefaultFieldValues) this._defaultFieldValues.Freeze();
            else this._defaultFieldValues = null;
        }

        #endregion
    }
}

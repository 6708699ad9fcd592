/*
 * Reads, edits and saves the Copy and Move settings as one XML-serialized object, stored either as
 * a persisted farm object or as an XML file in a site collection's root web. The static Load
 * overloads pick a store, wrap it in a StorageAdapter, and attach that adapter to the result, so
 * that Update and Delete later write back to the same place. Site loads overlay farm-wide values
 * (transaction limits, temporary folder, links list, install info) onto the site's own values. If
 * nothing is stored, the farm falls back to defaults, and a site falls back to the farm unless
 * only site settings are requested. Every property setter calls FailIfFrozen before changing
 * state, and OnFreeze detaches the adapter.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using AldaTec.Common;
using AldaTec.ComponentModel;
using AldaTec.Platform;
using AldaTec.Platform.Configuration;

using System;
using System.Collections.Generic;
using System.Configuration;
using ConfigurationElement = AldaTec.Platform.Configuration.ConfigurationElement;
using System.Data.SqlClient;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// Copy and Move Real settings root class. 
    /// </summary>
    [Serializable]
    [XmlRoot("CopyMoveSettings", Namespace = "http://www.aldatec.com/copymove", IsNullable = false)]
    public class CopyMoveSettings : ConfigurationElement
    {
        /// <summary>
        /// Passed to XmlSerializer in both FromXml and StorageAdapter.Deserialize, and matches the
        /// XmlRoot namespace, so stored XML must use this namespace to deserialize.
        /// </summary>
        private const string SettingsXmlNamespace = "http://www.aldatec.com/copymove";
        /// <summary>
        /// Name of the PersistedConfigurationString that FarmAdapter reads, writes and deletes
        /// under the farm's Id.
        /// </summary>
        private const string FarmSettingsObjectName = "CopyMoveFarmSettings";
        /// <summary>
        /// File name that SiteAdapter looks up in, and adds to, the root folder of the site
        /// collection's root web.
        /// </summary>
        private const string SiteSettingsFileName = "CopyMoveSettings.xml";

        private string _installInfo;
        private int _upgradeVersion;
        private bool _usePermissionLevels;
        private bool _injectEventProperties;
        private bool _keepTemporaryFilesUntilCleanup;

        /// <summary>
        /// Both collections stay null until their getter first runs, so the Has… properties can
        /// test for null without creating one.
        /// </summary>
        private ConfigurationStringCollection _siteUrls;
        private ConfigurationStringCollection _compatibleLists;

        /// <summary>
        /// Initial value 2000 already lies within the setter's lower bound of 500, so a fresh
        /// instance needs no clamping.
        /// </summary>
        private int _maxListSubFoldersInTree = 2000;
        private int _maxRecentFoldersInTree = 20;

        private string _temporaryFilesLocation;
        private string _eventReceiverClass;

        private bool _copyActionEnabled = true;
        private bool _moveActionEnabled = true;
        private bool _exportActionEnabled = true;
        private bool _importActionEnabled = true;
        private bool _includeMySite = true;
        private bool _includeFollowedSites = true;
        private bool _allowUserSites = true;
        private bool _useRecycleBin = true;
        private bool _warnOnVersionHistoryLoss = true;
        private bool _warnOnContentTypeLoss = true;
        private bool _warnOnMetaDataLoss = true;
        private bool _transactionLimitsEnabled = true;
        private bool _reportDetailedErrors = true;

        /// <summary>
        /// These defaults lie within the ranges that LoadFromAdapter clamps to (1–2000 for user
        /// limits, 1–10000 for admin limits).
        /// </summary>
        private int _maxTransactionItemCount = 250;
        private int _maxTransactionSize = 250;
        private int _maxAdminTransactionItemCount = 2000;
        private int _maxAdminTransactionSize = 2000;
        private int _recentDestinationLinksRetentionDays = 90;

        /// <summary>
        /// Default states differ by action: the copy options start unchecked, while the move
        /// properties and versions options start checked.
        /// </summary>
        private CopyMoveOptionState _copyPropertiesOptionState = CopyMoveOptionState.Unchecked;
        private CopyMoveOptionState _copyVersionsOptionState = CopyMoveOptionState.Unchecked;
        private CopyMoveOptionState _copyPermissionsOptionState = CopyMoveOptionState.Unchecked;
        private CopyMoveOptionState _movePropertiesOptionState = CopyMoveOptionState.Checked;
        private CopyMoveOptionState _moveVersionsOptionState = CopyMoveOptionState.Checked;
        private CopyMoveOptionState _movePermissionsOptionState = CopyMoveOptionState.Unchecked;

        /// <summary>
        /// The "~mysite" prefix is one of the forms that IsLinksListEnabled accepts, so the default
        /// counts as enabled.
        /// </summary>
        private string _linksListUrl = "~mysite/Lists/CopyMoveLinks";

        private string _customJSUrl;

        /// <summary>
        /// Set only by the Load paths and by StorageAdapter.Deserialize. Instances made with new,
        /// FromXml or Clone have none, so Update and Delete on them throw
        /// CopyMoveConfigurationException.
        /// </summary>
        [NonSerialized]
        private StorageAdapter _storageAdapter;
        /// <summary>
        /// Set only in Load(SPSite, bool) when the site collection has its own settings file. It is
        /// never serialized and never copied by Clone.
        /// </summary>
        [NonSerialized]
        private bool _inherited;

        public CopyMoveSettings()
            : base()
        {

        }

        /// <summary>
        /// The copy gets a fresh object without storage adapter or Inherited flag, so it can be
        /// serialized and saved without touching the source instance.
        /// </summary>
        private CopyMoveSettings(CopyMoveSettings other)
            : this()
        {
            // Copied by hand because Merge does not copy _installInfo.
            this._installInfo = other._installInfo;
            this.Merge(other);
        }

        [XmlElement(ElementName = "InstallInfo")]
        public string InstallInfo
        {
            get { return _installInfo; }
            set { FailIfFrozen(); _installInfo = value; }
        }

        [XmlElement(ElementName = "UpgradeVersion")]
        public int UpgradeVersion
        {
            get { return _upgradeVersion; }
            set { FailIfFrozen(); _upgradeVersion = value; }
        }

        /// <summary>
        /// The property has no setter, so on deserialization XmlSerializer fills the collection
        /// returned by the lazy getter. Each SiteUrl element becomes one entry.
        /// </summary>
        [XmlArray(ElementName = "SiteUrls")]
        [XmlArrayItem(ElementName = "SiteUrl")]
        public ConfigurationStringCollection SiteUrls
        {
            get
            {
                if (_siteUrls == null)
                    _siteUrls = new ConfigurationStringCollection(this);

                return _siteUrls;
            }
        }

        /// <summary>
        /// Each CompatibleLists element holds one group string; GetDefaultSettings fills three
        /// comma-separated groups when nothing has been loaded.
        /// </summary>
        [XmlArray(ElementName = "CompatibleListGroups")]
        [XmlArrayItem(ElementName = "CompatibleLists")]
        public ConfigurationStringCollection CompatibleLists
        {
            get
            {
                if (_compatibleLists == null)
                    _compatibleLists = new ConfigurationStringCollection(this);

                return _compatibleLists;
            }
        }

        [XmlElement(ElementName = "CopyActionEnabled")]
        public bool CopyActionEnabled
        {
            get { return _copyActionEnabled; }
            set { FailIfFrozen(); this._copyActionEnabled = value; }
        }

        [XmlElement(ElementName = "MoveActionEnabled")]
        public bool MoveActionEnabled
        {
            get { return _moveActionEnabled; }
            set { FailIfFrozen(); this._moveActionEnabled = value; }
        }

        [XmlElement(ElementName = "ExportActionEnabled")]
        public bool ExportActionEnabled
        {
            get { return _exportActionEnabled; }
            set { FailIfFrozen(); this._exportActionEnabled = value; }
        }

        [XmlElement(ElementName = "ImportActionEnabled")]
        public bool ImportActionEnabled
        {
            get { return _importActionEnabled; }
            set { FailIfFrozen(); this._importActionEnabled = value; }
        }

        [XmlElement(ElementName = "CopyPropertiesOptionState")]
        public CopyMoveOptionState CopyPropertiesOptionState
        {
            get { return _copyPropertiesOptionState; }
            set { FailIfFrozen(); this._copyPropertiesOptionState = value; }
        }

        [XmlElement(ElementName = "CopyVersionsOptionState")]
        public CopyMoveOptionState CopyVersionsOptionState
        {
            get { return _copyVersionsOptionState; }
            set { FailIfFrozen(); this._copyVersionsOptionState = value; }
        }

        [XmlElement(ElementName = "CopyPermissionsOptionState")]
        public CopyMoveOptionState CopyPermissionsOptionState
        {
            get { return _copyPermissionsOptionState; }
            set { FailIfFrozen(); this._copyPermissionsOptionState = value; }
        }

        [XmlElement(ElementName = "MovePropertiesOptionState")]
        public CopyMoveOptionState MovePropertiesOptionState
        {
            get { return _movePropertiesOptionState; }
            set { FailIfFrozen(); this._movePropertiesOptionState = value; }
        }

        [XmlElement(ElementName = "MoveVersionsOptionState")]
        public CopyMoveOptionState MoveVersionsOptionState
        {
            get { return _moveVersionsOptionState; }
            set { FailIfFrozen(); this._moveVersionsOptionState = value; }
        }

        [XmlElement(ElementName = "MovePermissionsOptionState")]
        public CopyMoveOptionState MovePermissionsOptionState
        {
            get { return _movePermissionsOptionState; }
            set { FailIfFrozen(); this._movePermissionsOptionState = value; }
        }

        [XmlElement(ElementName = "IncludeMySite")]
        public bool IncludeMySite
        {
            get { return _includeMySite; }
            set { FailIfFrozen(); this._includeMySite = value; }
        }

        [XmlElement(ElementName = "IncludeFollowedSites")]
        public bool IncludeFollowedSites
        {
            get { return _includeFollowedSites; }
            set { FailIfFrozen(); this._includeFollowedSites = value; }
        }

        [XmlElement(ElementName = "AllowUserSiteCollections")]
        public bool AllowUserSites
        {
            get { return _allowUserSites; }
            set { FailIfFrozen(); this._allowUserSites = value; }
        }

        [XmlElement(ElementName = "UseRecycleBin")]
        public bool UseRecycleBin
        {
            get { return _useRecycleBin; }
            set { FailIfFrozen(); this._useRecycleBin = value; }
        }

        [XmlElement(ElementName = "UsePermissionLevels")]
        public bool UsePermissionLevels
        {
            get { return _usePermissionLevels; }
            set { FailIfFrozen(); this._usePermissionLevels = value; }
        }

        [XmlElement(ElementName = "WarnOnVersionHistoryLoss")]
        public bool WarnOnVersionHistoryLoss
        {
            get { return _warnOnVersionHistoryLoss; }
            set { FailIfFrozen(); this._warnOnVersionHistoryLoss = value; }
        }

        [XmlElement(ElementName = "WarnOnContentTypeLoss")]
        public bool WarnOnContentTypeLoss
        {
            get { return _warnOnContentTypeLoss; }
            set { FailIfFrozen(); this._warnOnContentTypeLoss = value; }
        }

        [XmlElement(ElementName = "WarnOnMetaDataLoss")]
        public bool WarnOnMetaDataLoss
        {
            get { return _warnOnMetaDataLoss; }
            set { FailIfFrozen(); this._warnOnMetaDataLoss = value; }
        }

        /// <summary>
        /// The setter also runs when XmlSerializer reads the element, so stored values are clamped
        /// on load; Merge writes the field directly and skips this check.
        /// </summary>
        [XmlElement(ElementName = "MaxListSubFolders")]
        public int MaxListSubFoldersInTree
        {
            get { return _maxListSubFoldersInTree; }
            set
            {
                FailIfFrozen();
                // Values below 500 are raised: for example 100 is stored as 500, while 2000 is
                // kept as is.
                if (value < 500) _maxListSubFoldersInTree = 500;
                else if (value > 50000) _maxListSubFoldersInTree = 5000;
                else _maxListSubFoldersInTree = value;
            }
        }

        [XmlElement(ElementName = "MaxRecentFolders")]
        public int MaxRecentFoldersInTree
        {
            get { return _maxRecentFoldersInTree; }
            set
            {
                FailIfFrozen();
                // Clamped to 1–100: 0 becomes 1, 250 becomes 100 and 20 is kept.
                if (value < 1) _maxRecentFoldersInTree = 1;
                else if (value > 100) _maxRecentFoldersInTree = 100;
                else _maxRecentFoldersInTree = value;
            }
        }

        /// <summary>
        /// None of the four transaction limit setters checks its range here; LoadFromAdapter clamps
        /// them after every adapter load.
        /// </summary>
        [XmlElement(ElementName = "MaxTransactionItemCount")]
        public int MaxTransactionItemCount
        {
            get { return _maxTransactionItemCount; }
            set { FailIfFrozen(); this._maxTransactionItemCount = value; }
        }

        [XmlElement(ElementName = "MaxTransactionSize")]
        public int MaxTransactionSize
        {
            get { return _maxTransactionSize; }
            set { FailIfFrozen(); this._maxTransactionSize = value; }
        }

        [XmlElement(ElementName = "MaxAdminTransactionItemCount")]
        public int MaxAdminTransactionItemCount
        {
            get { return _maxAdminTransactionItemCount; }
            set { FailIfFrozen(); this._maxAdminTransactionItemCount = value; }
        }

        [XmlElement(ElementName = "MaxAdminTransactionSize")]
        public int MaxAdminTransactionSize
        {
            get { return _maxAdminTransactionSize; }
            set { FailIfFrozen(); this._maxAdminTransactionSize = value; }
        }

        [XmlElement(ElementName = "TemporaryFilesLocation")]
        public string TemporaryFilesLocation
        {
            get
            {
                // An empty location is resolved lazily to a "AldaTec" folder under the expanded
                // diagnostics log path, and the result is cached in the field. After that, the
                // value is serialized along with the other settings.
                if (string.IsNullOrEmpty(_temporaryFilesLocation))
                {
                    string expandedLocalPath =
                        System.Environment.ExpandEnvironmentVariables(SPDiagnosticsService.Local.LogLocation);
                    _temporaryFilesLocation = System.IO.Path.Combine(expandedLocalPath, "AldaTec");
                }
                return _temporaryFilesLocation;
            }
            set { FailIfFrozen(); _temporaryFilesLocation = value; }
        }

        [XmlElement(ElementName = "TransactionLimitsEnabled")]
        public bool TransactionLimitsEnabled
        {
            get { return _transactionLimitsEnabled; }
            set { FailIfFrozen(); this._transactionLimitsEnabled = value; }
        }

        [XmlElement(ElementName = "ReportDetailedErrors")]
        public bool ReportDetailedErrors
        {
            get { return _reportDetailedErrors; }
            set { FailIfFrozen(); this._reportDetailedErrors = value; }
        }

        [XmlElement(ElementName = "InjectEventProperties")]
        public bool InjectEventProperties
        {
            get { return _injectEventProperties; }
            set { FailIfFrozen(); this._injectEventProperties = value; }
        }

        [XmlElement(ElementName = "KeepTemporaryFilesUntilCleanup")]
        public bool KeepTemporaryFilesUntilCleanup
        {
            get { return _keepTemporaryFilesUntilCleanup; }
            set { FailIfFrozen(); this._keepTemporaryFilesUntilCleanup = value; }
        }

        [XmlElement(ElementName = "EventReceiverClass")]
        public string EventReceiverClass
        {
            get { return _eventReceiverClass; }
            set { FailIfFrozen(); _eventReceiverClass = value; }
        }

        [XmlElement(ElementName = "LinksListUrl")]
        public string LinksListUrl
        {
            get { return _linksListUrl; }
            set { FailIfFrozen(); _linksListUrl = value; }
        }

        /// <summary>
        /// Days a recent destination link is kept in the user links lists (farm value).
        /// </summary>
        [XmlElement(ElementName = "RecentDestinationLinksRetentionDays")]
        public int RecentDestinationLinksRetentionDays
        {
            get { return _recentDestinationLinksRetentionDays; }
            set { FailIfFrozen(); _recentDestinationLinksRetentionDays = value; }
        }

        [XmlElement(ElementName = "CustomJSUrl")]
        public string CustomJSUrl
        {
            get { return _customJSUrl; }
            set { FailIfFrozen(); _customJSUrl = value; }
        }

        /// <summary>
        /// True only for settings loaded from a site collection's own file; farm and default
        /// settings leave it false.
        /// </summary>
        [XmlIgnore]
        public bool Inherited
        {
            get
            {
                return _inherited;
            }
        }

        [XmlIgnore]
        public bool HasSiteCollectionUrls
        {
            get
            {
                // Reads the field instead of the property so the check does not create an empty
                // collection.
                return
                    _siteUrls != null
                    && _siteUrls.Count > 0;
            }
        }

        [XmlIgnore]
        public bool HasCompatibleLists
        {
            get
            {
                return
                    _compatibleLists != null
                    && _compatibleLists.Count > 0;
            }
        }

        [XmlIgnore]
        public bool HasEnabledActions
        {
            get
            {
                // True when at least one of the four actions is on; with all four off, no action
                // is enabled.
                return this.CopyActionEnabled
                    || this.MoveActionEnabled
                    || this.ExportActionEnabled
                    || this.ImportActionEnabled;
            }
        }

        [XmlIgnore]
        public bool IsLinksListEnabled
        {
            get
            {
                // The prefix checks are case-insensitive. For example, the default
                // "~mysite/Lists/CopyMoveLinks" returns true, while a bare relative path such as
                // "Lists/Links" matches no prefix and returns false.
                if (string.IsNullOrEmpty(_linksListUrl))
                {
                    return false;
                }
                // Check if it is an absolute URL
                if (_linksListUrl.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (_linksListUrl.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (_linksListUrl.StartsWith("~sitecollection", System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (_linksListUrl.StartsWith("~site", System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (_linksListUrl.StartsWith("~mysite", System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A non-empty site URL list is frozen with its owner, and an empty one is dropped so
        /// HasSiteCollectionUrls stays false.
        /// </summary>
        protected override void OnFreeze()
        {
            if (HasSiteCollectionUrls)
            {
                _siteUrls.Freeze();
            }
            else
            {
                _siteUrls = null;
            }

            // Detaching the adapter means a frozen instance can no longer reach its store through
            // Update or Delete.
            _storageAdapter = null;
        }

        /// <summary>
        /// The copy shares no collections with the source: Merge rebuilds SiteUrls and
        /// CompatibleLists value by value.
        /// </summary>
        public CopyMoveSettings Clone()
        {
            return new CopyMoveSettings(this);
        }

        /// <summary>
        /// Inside a SharePoint request the current site collection is used, which may fall back to
        /// the farm. Outside a request, such as in a timer job or console, the local farm is read
        /// directly.
        /// </summary>
        public static CopyMoveSettings Load()
        {
            if (SPContext.Current != null)
                return Load(SPContext.Current.Site);
            else
                return CopyMoveSettings.Load(SPFarm.Local);
        }

        /// <summary>
        /// Never returns null. When no farm object exists, defaults are returned with the farm
        /// adapter attached, so a first Update creates the persisted object.
        /// </summary>
        public static CopyMoveSettings Load(SPFarm farm)
        {
            FarmAdapter adapter = new FarmAdapter(farm);

            CopyMoveSettings newSettings = CopyMoveSettings.LoadFromAdapter(adapter);
            // Null here means the stored string was absent or empty. Unreadable XML has already
            // been replaced by defaults inside Deserialize.
            if (newSettings == null)
            {
                newSettings = CopyMoveSettings.GetDefaultSettings();
                newSettings._storageAdapter = adapter;
            }
            return newSettings;
        }

        public static CopyMoveSettings Load(SPSite site)
        {
            return CopyMoveSettings.Load(site, false);
        }

        /// <summary>
        /// Returns null only when siteSettingsOnly is true and the site collection has no settings
        /// file of its own.
        /// </summary>
        public static CopyMoveSettings Load(SPSite site, bool siteSettingsOnly)
        {
            SiteAdapter adapter = new SiteAdapter(site);

            CopyMoveSettings newSettings = CopyMoveSettings.LoadFromAdapter(adapter);
            if (newSettings != null)
            {
                // The site's own file was found, so the values below overlay farm-wide settings on
                // the site's values.
                newSettings._inherited = true;
                if (siteSettingsOnly == false)
                {
                    // When retrieving site settings, all non-site specific settings are retrieved from the farm
                    CopyMoveSettings farmSettings = CopyMoveSettings.Load(SPFarm.Local);
                    // These writes go through the public setters; the instance comes straight from
                    // deserialization and is not frozen, so FailIfFrozen passes. The farm load
                    // here never returns null.
                    newSettings.KeepTemporaryFilesUntilCleanup = farmSettings.KeepTemporaryFilesUntilCleanup;
                    newSettings.InjectEventProperties = farmSettings.InjectEventProperties;
                    newSettings.TransactionLimitsEnabled = farmSettings.TransactionLimitsEnabled;
                    newSettings.MaxAdminTransactionItemCount = farmSettings.MaxAdminTransactionItemCount;
                    newSettings.MaxAdminTransactionSize = farmSettings.MaxAdminTransactionSize;
                    newSettings.MaxTransactionItemCount = farmSettings.MaxTransactionItemCount;
                    newSettings.MaxTransactionSize = farmSettings.MaxTransactionSize;
                    newSettings.TemporaryFilesLocation = farmSettings.TemporaryFilesLocation;
                    newSettings.LinksListUrl = farmSettings.LinksListUrl;
                    newSettings.InstallInfo = farmSettings.InstallInfo;
                }
            }
            else if (siteSettingsOnly == false)
            {
                // The site has no file, so farm values (or farm defaults) are used, but the
                // adapter is swapped for the site adapter. A later Update writes a new site file
                // instead of changing the farm object.
                newSettings = CopyMoveSettings.Load(SPFarm.Local);
                newSettings._storageAdapter = adapter;
            }
            return newSettings;
        }

        /// <summary>
        /// Parses with FromXml, so malformed XML throws here instead of falling back to defaults as
        /// adapter loads do.
        /// </summary>
        public void Merge(string newSettingsXml)
        {
            CopyMoveSettings newSettings = CopyMoveSettings.FromXml( newSettingsXml );
            this.Merge(newSettings);            
        }

        /// <summary>
        /// Copies fields directly, not through setters. The folder-tree clamps in the setters do
        /// not apply, and InstallInfo is not copied.
        /// </summary>
        public void Merge(CopyMoveSettings newSettings)
        {
            FailIfFrozen();

            this._upgradeVersion = newSettings._upgradeVersion;
            this._maxListSubFoldersInTree = newSettings._maxListSubFoldersInTree;
            this._maxRecentFoldersInTree = newSettings._maxRecentFoldersInTree;
            this._maxTransactionItemCount = newSettings._maxTransactionItemCount;
            this._maxTransactionSize = newSettings._maxTransactionSize;
            this._maxAdminTransactionItemCount = newSettings._maxAdminTransactionItemCount;
            this._maxAdminTransactionSize = newSettings._maxAdminTransactionSize;
            this._transactionLimitsEnabled = newSettings._transactionLimitsEnabled;
            this._reportDetailedErrors = newSettings._reportDetailedErrors;
            this._injectEventProperties = newSettings._injectEventProperties;
            this._keepTemporaryFilesUntilCleanup = newSettings._keepTemporaryFilesUntilCleanup;
            this._copyActionEnabled = newSettings._copyActionEnabled;
            this._moveActionEnabled = newSettings._moveActionEnabled;
            this._exportActionEnabled = newSettings._exportActionEnabled;
            this._importActionEnabled = newSettings._importActionEnabled;
            this._includeMySite = newSettings._includeMySite;
            this._includeFollowedSites = newSettings._includeFollowedSites;
            this._allowUserSites = newSettings._allowUserSites;
            this._copyPropertiesOptionState = newSettings._copyPropertiesOptionState;
            this._copyVersionsOptionState = newSettings._copyVersionsOptionState;
            this._copyPermissionsOptionState = newSettings._copyPermissionsOptionState;
            this._movePropertiesOptionState = newSettings._movePropertiesOptionState;
            this._moveVersionsOptionState = newSettings._moveVersionsOptionState;
            this._movePermissionsOptionState = newSettings._movePermissionsOptionState;
            this._useRecycleBin = newSettings._useRecycleBin;
            this._usePermissionLevels = newSettings._usePermissionLevels;
            this._warnOnContentTypeLoss = newSettings._warnOnContentTypeLoss;
            this._warnOnMetaDataLoss = newSettings._warnOnMetaDataLoss;
            this._warnOnVersionHistoryLoss = newSettings._warnOnVersionHistoryLoss;

            // A null source collection leaves this instance's collection untouched, while a
            // non-null one replaces it entirely. Copying an empty list therefore clears the
            // target.
            if (newSettings._siteUrls != null)
            {
                // A new collection owned by this instance is built instead of sharing the
                // source's, so freezing one does not affect the other.
                this._siteUrls = new ConfigurationStringCollection(this);
                foreach (ConfigurationString setting in newSettings._siteUrls)
                {
                    this._siteUrls.Add(setting.Value);
                }
            }

            if (newSettings._compatibleLists != null)
            {
                this._compatibleLists = new ConfigurationStringCollection(this);
                foreach (ConfigurationString list in newSettings._compatibleLists)
                {
                    this._compatibleLists.Add(list.Value);
                }
            }

            // Reads the backing field, not the property, so an unset temporary location stays
            // empty instead of resolving to the log path.
            this._temporaryFilesLocation = newSettings._temporaryFilesLocation;
            this._eventReceiverClass = newSettings._eventReceiverClass;
            this._linksListUrl = newSettings._linksListUrl;
            this._customJSUrl = newSettings._customJSUrl;
        }

        /// <summary>
        /// Writes back to the store the instance was loaded from. For site settings that had no
        /// file, this is the site even though the values came from the farm.
        /// </summary>
        public void Update()
        {
            FailIfFrozen();

            // Instances from new, FromXml or Clone, and frozen ones after OnFreeze, have no
            // adapter and end here.
            if (_storageAdapter == null)
            {
                throw new CopyMoveConfigurationException("No storage adapter");
            }
            using (new SPMonitoredScope("AldaTec.CopyMove.CopyMoveSettings.Update"))
            {
                _storageAdapter.SaveSettings(this);
            }
        }

        /// <summary>
        /// Removes only the store attached at load time; the instance's values in memory remain.
        /// </summary>
        public void Delete()
        {
            FailIfFrozen();

            if (_storageAdapter == null)
            {
                throw new CopyMoveConfigurationException("No storage context");
            }
            using (new SPMonitoredScope("AldaTec.CopyMove.CopyMoveSettings.Delete"))
            {
                _storageAdapter.DeleteSettings();
            }
        }

        /// <summary>
        /// Unlike StorageAdapter.Deserialize, this throws on bad input (XmlSerializer raises
        /// InvalidOperationException) and attaches no storage adapter.
        /// </summary>
        public static CopyMoveSettings FromXml(string xml)
        {
            CopyMoveSettings values;
            XmlSerializer deserializer
                    = new XmlSerializer(typeof(CopyMoveSettings)
                    , SettingsXmlNamespace);
            using (XmlTextReader reader
                    = new XmlTextReader(new StringReader(xml)))
            {
                // DTDs are rejected and no resolver is set, so the reader does not load external
                // entities or documents named in the XML.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.XmlResolver = null;
                values
                    = (CopyMoveSettings)deserializer.Deserialize(reader);
            }
            return values;
        }

        /// <summary>
        /// The instance has no storage adapter; Load(SPFarm) and StorageAdapter.Deserialize attach
        /// one when they return defaults.
        /// </summary>
        public static CopyMoveSettings GetDefaultSettings()
        {
            CopyMoveSettings defaultSettings = new CopyMoveSettings();
            // Each entry is a single comma-separated group string, matching the form in which
            // stored CompatibleLists elements are read.
            defaultSettings.CompatibleLists.Add("101,109,700");
            defaultSettings.CompatibleLists.Add("107,150,171");
            defaultSettings.CompatibleLists.Add("850");

            return defaultSettings;
        }

        #region Implementation

        /// <summary>
        /// Every adapter load passes through here. It returns null when nothing is stored,
        /// otherwise a settings object whose transaction limits are brought into range.
        /// </summary>
        private static CopyMoveSettings LoadFromAdapter(StorageAdapter adapter)
        {
            CopyMoveSettings settings;
            using (new SPMonitoredScope("AldaTec.CopyMove.CopyMoveSettings.Load"))
            {
                // Runs inside an SPMonitoredScope so the load time is recorded under this name.
                settings = adapter.LoadSettings();
            }
            if (settings != null)
            {
                // Site files store 0 for the user limits, so they load as 1 here and are then
                // overwritten by farm values unless only site settings were requested. A stored
                // 5000 becomes 2000, and an admin value of 20000 becomes 10000.
                settings.MaxTransactionSize = Clamp(settings.MaxTransactionSize, 1, 2000);
                settings.MaxTransactionItemCount = Clamp(settings.MaxTransactionItemCount, 1, 2000);
                settings.MaxAdminTransactionSize = Clamp(settings.MaxAdminTransactionSize, 1, 10000);
                settings.MaxAdminTransactionItemCount = Clamp(settings.MaxAdminTransactionItemCount, 1, 10000);
            }
            return settings;
        }

        /// <summary>
        /// Example: Clamp(0, 1, 2000) returns 1, Clamp(5000, 1, 2000) returns 2000, and Clamp(250,
        /// 1, 2000) returns 250. min must not exceed max, or the lower bound wins.
        /// </summary>
        private static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        /// <summary>
        /// Each subclass stores one serialized settings string in a single place. The base class
        /// turns that string back into an object bound to the adapter that read it.
        /// </summary>
        private abstract class StorageAdapter
        {
            internal abstract CopyMoveSettings LoadSettings();
            internal abstract void SaveSettings(CopyMoveSettings settings);
            internal abstract void DeleteSettings();

            protected StorageAdapter()
            {

            }

            /// <summary>
            /// Returns null for null or empty input, which callers read as "nothing stored" and
            /// handle with their own fallback.
            /// </summary>
            protected CopyMoveSettings Deserialize(string xml)
            {
                CopyMoveSettings newSettings = null;
                if(false==string.IsNullOrEmpty(xml))
                {
                    try
                    {
                        XmlSerializer deserializer
                            = new XmlSerializer(typeof(CopyMoveSettings)
                            , SettingsXmlNamespace);
                        using (XmlTextReader reader
                                = new XmlTextReader(new StringReader(xml)))
                        {
                            reader.DtdProcessing = DtdProcessing.Prohibit;
                            reader.XmlResolver = null;
                            newSettings
                                = (CopyMoveSettings)deserializer.Deserialize(reader);
                        }
                    }
                    catch (XmlException)
                    {
                        // If the XML is invalid, it is possible the settings are
                        // from a previous version. To be safe we load defaults.
                        newSettings = CopyMoveSettings.GetDefaultSettings();
                    }
                    catch (System.InvalidOperationException)
                    {
                        // If the XML is invalid, it is possible the settings are
                        // from a previous version. To be safe we load defaults.
                        newSettings = CopyMoveSettings.GetDefaultSettings();
                    }
                    // Set for both parsed and default results, so an Update after a failed parse
                    // overwrites the unreadable data with the current values.
                    newSettings._storageAdapter=this;
                }
                return newSettings;
            }
        }
        /// <summary>
        /// Keeps the install info from the last load and puts it back on save, so a saved object
        /// carries the farm's existing value and not whatever the caller set.
        /// </summary>
        private class FarmAdapter : StorageAdapter
        {
            private readonly SPFarm _farm;
            /// <summary>
            /// Filled only by LoadSettings; with a fresh adapter or an empty store it stays null
            /// and the caller's InstallInfo is saved unchanged.
            /// </summary>
            private string _installInfo;

            internal FarmAdapter(SPFarm farm)
            {
                this._farm = farm;
            }

            internal override CopyMoveSettings LoadSettings()
            {
                string storedData = null;
                try
                {
                    // The object is found by name under the farm's Id; a missing object or null
                    // value leaves storedData null, and Deserialize returns null.
                    PersistedConfigurationString setting = (PersistedConfigurationString)_farm.GetObject(FarmSettingsObjectName, _farm.Id, typeof(PersistedConfigurationString));
                    if (setting != null && setting.Value != null)
                    {
                        storedData = setting.Value;
                    }

                    CopyMoveSettings newSettings = this.Deserialize(storedData);
                    // Remembered for SaveSettings; null when nothing was stored.
                    this._installInfo = (newSettings != null) ? newSettings.InstallInfo : null;
                    return newSettings;
                }
                catch (SPException SPCME)
                {
                    throw new CopyMoveConfigurationException(SPCME.Message, SPCME);
                }
                catch (SqlException SEX)
                {
                    throw new CopyMoveConfigurationException(SEX.Message, SEX);
                }
            }

            /// <summary>
            /// Saves a clone, so the caller's instance keeps its own InstallInfo. Every listed
            /// exception is rethrown as CopyMoveConfigurationException with the original as inner
            /// exception, except SecurityException, which becomes UnauthorizedAccessException.
            /// </summary>
            internal override void SaveSettings(CopyMoveSettings settings)
            {
                // ArgumentOutOfRangeException derives from ArgumentException, so its catch must
                // come before the ArgumentException catch to compile.
                try
                {
                    CopyMoveSettings newSettings = settings.Clone();
                    // Only a non-empty loaded value replaces the caller's InstallInfo.
                    if (string.IsNullOrEmpty(this._installInfo) == false)
                    {
                        newSettings.InstallInfo = this._installInfo;
                    }

                    PersistedConfigurationString setting = (PersistedConfigurationString)this._farm.GetObject(FarmSettingsObjectName, this._farm.Id, typeof(PersistedConfigurationString));
                    if (setting == null)
                    {
                        // Configuration object does not exist, create it;
                        setting = new PersistedConfigurationString(FarmSettingsObjectName, this._farm);
                    }
                    // The whole settings object is stored as one XML string; Update on the
                    // persisted object writes it to the configuration store.
                    setting.Value = newSettings.GetXml();
                    setting.Update();
                }
                catch (ArgumentOutOfRangeException OREX)
                {
                    throw new CopyMoveConfigurationException(OREX.Message, OREX);
                }
                catch (SPDuplicateObjectException DPOEX)
                {
                    throw new CopyMoveConfigurationException(DPOEX.Message, DPOEX);
                }
                catch (ArgumentException AEX)
                {
                    throw new CopyMoveConfigurationException(AEX.Message, AEX);
                }
                catch (InvalidOperationException IOEX)
                {
                    throw new CopyMoveConfigurationException(IOEX.Message, IOEX);
                }
                catch (SecurityException SCEX)
                {
                    throw new UnauthorizedAccessException(SCEX.Message, SCEX);
                }
                catch (SPDeletedConcurrencyException DCEX)
                {
                    throw new CopyMoveConfigurationException(DCEX.Message, DCEX);
                }
                catch (SPUpdatedConcurrencyException UCEX)
                {
                    throw new CopyMoveConfigurationException(UCEX.Message, UCEX);
                }
                catch (SPException SPCME)
                {
                    throw new CopyMoveConfigurationException(SPCME.Message, SPCME);
                }
                catch (SqlException SEX)
                {
                    throw new CopyMoveConfigurationException(SEX.Message, SEX);
                }
            }

            /// <summary>
            /// Does nothing when the object is missing or holds no value. SharePoint and SQL errors
            /// are wrapped as in the other farm methods.
            /// </summary>
            internal override void DeleteSettings()
            {
                try
                {
                    PersistedConfigurationString setting = (PersistedConfigurationString)this._farm.GetObject(
                        FarmSettingsObjectName, this._farm.Id, typeof(PersistedConfigurationString));
                    if (setting != null && setting.Value != null)
                    {
                        // Configuration object exists, delete it
                        setting.Delete();
                    }
                }
                catch (SPException SPCME)
                {
                    throw new CopyMoveConfigurationException(SPCME.Message, SPCME);
                }
                catch (SqlException SEX)
                {
                    throw new CopyMoveConfigurationException(SEX.Message, SEX);
                }
            }
        }
        /// <summary>
        /// Keeps each site collection's settings in a file at the root of its root web. The
        /// farm-level fields are blanked on save and supplied by the farm on load.
        /// </summary>
        private class SiteAdapter : StorageAdapter
        {
            private readonly SPSite _site;

            internal SiteAdapter(SPSite site)
            {
                this._site = site;
            }

            /// <summary>
            /// Returns null when the file does not exist; only IOException and SPException are
            /// wrapped, and parse errors are handled in Deserialize.
            /// </summary>
            internal override CopyMoveSettings LoadSettings()
            {
                CopyMoveSettings settings = null ;
                string xmlContent = null;

                try
                {
                    // The delegate fills the captured xmlContent variable, which is read after the
                    // call returns.
                    AldaTec.Platform.BRIRERELHelper.CodeToRun codeToRun
                            = new AldaTec.Platform.BRIRERELHelper.CodeToRun(
                        delegate
                        {
                            // A new SPSite is opened from the ID inside the delegate instead of
                            // reusing _site, and the using block disposes it.
                            using (SPSite site = new SPSite(this._site.ID))
                            {
                                SPFile file = this.GetSettingsFile(site);
                                if (file != null)
                                {
                                    // Decoded with Encoding.Default, the same encoding
                                    // SaveSettings uses to write the bytes, so a saved file reads
                                    // back unchanged on the same machine.
                                    xmlContent = System.Text.Encoding.Default.GetString(file.OpenBinary());
                                }
                            }
                        });
                    // In a request context the read is routed through
                    // BRIRERELHelper.RunAsProcessAccount; without one, the file is read directly
                    // through the given SPSite.
                    if (SPContext.Current != null)
                    {
                        AldaTec.Platform.BRIRERELHelper.RunAsProcessAccount(codeToRun);
                    }
                    else
                    {
                        SPFile file = this.GetSettingsFile(this._site);
                        if (file != null)
                        {
                            xmlContent = System.Text.Encoding.Default.GetString(file.OpenBinary());
                        }
                    }
                }
                catch (IOException IOX)
                {
                    throw new CopyMoveConfigurationException(IOX.Message, IOX);
                }
                catch (SPException SPCME)
                {
                    throw new CopyMoveConfigurationException(SPCME.Message, SPCME);
                }

                // A missing file leaves xmlContent null, so the method returns null and
                // Load(SPSite) falls back to the farm.
                if (xmlContent != null)
                {
                    settings = base.Deserialize(xmlContent);
                }

                return settings;
            }

            /// <summary>
            /// Writes the XML to the existing file, or adds a new file to the root web's root
            /// folder when none exists. The exception wrapping matches LoadSettings.
            /// </summary>
            internal override void SaveSettings(CopyMoveSettings settings)
            {
                try
                {
                    // The farm-level fields are cleared on a clone, so the caller's instance keeps
                    // its values.
                    CopyMoveSettings newSettings = settings.Clone();
                    newSettings.InstallInfo = null; // Store Install Info at Farm Level
                    newSettings.TemporaryFilesLocation = null; // Store Temporary File Folder at farm level
                    newSettings.LinksListUrl = null; // Store Links List URL at farm level
                    // Zero is not clamped by the setter; LoadFromAdapter later raises it to 1,
                    // before the farm values replace it.
                    newSettings.MaxTransactionItemCount = 0; // Store Transaction Limits at farm level
                    newSettings.MaxTransactionSize = 0; // Store Transaction Limits at farm level

                    string xmlContent = newSettings.GetXml();

                    // Encoding.Default must stay in step with the decoding in LoadSettings, or
                    // non-ASCII characters would not read back.
                    byte[] rgbxmlContent = System.Text.Encoding.Default.GetBytes(xmlContent);
                    SPFile file = this.GetSettingsFile(this._site);
                    
                    if (file != null)
                    {
                        file.SaveBinary(rgbxmlContent);
                    }
                    else
                    {
                        // Only reached when GetSettingsFile found no file, so Add does not collide
                        // with an existing file of the same name.
                        this._site.RootWeb.RootFolder.Files.Add(SiteSettingsFileName, rgbxmlContent);
                    }
                }
                catch (IOException IOX)
                {
                    throw new CopyMoveConfigurationException(IOX.Message, IOX);
                }
                catch (SPException SPCME)
                {
                    throw new CopyMoveConfigurationException(SPCME.Message, SPCME);
                }
            }

            /// <summary>
            /// Does nothing when there is no file. It has no try/catch, so SharePoint exceptions
            /// reach the caller unwrapped.
            /// </summary>
            internal override void DeleteSettings()
            {
                SPFile file = this.GetSettingsFile(this._site);
                if (file != null)
                {
                    file.Delete();
                }
            }

            /// <summary>
            /// The file is always looked up in the root web, whichever web of the site collection
            /// the request came from.
            /// </summary>
            private SPFile GetSettingsFile(SPSite site)
            {
                SPWeb web = site.RootWeb;
                string fileUrl = AldaTec.Common.Url.Combine(new [] {web.ServerRelativeUrl, SiteSettingsFileName});
                // GetFile returns an SPFile object even for a path with no file, so existence is
                // tested through Exists instead of null.
                SPFile file = web.GetFile(fileUrl);
                if (file.Exists)
                {
                    return file;
                }
                else
                {
                    return null;
                }
            }

        }

        #endregion
    }
}

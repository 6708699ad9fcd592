/*
 * Holds the farm-wide copy/move options and stores them as one XML string in a SharePoint
 * persisted object under the farm. Load reads that string under a key built from the assembly
 * name, falling back to a second fixed key. It deserializes the string with XmlSerializer and then
 * attaches the farm; when nothing is stored it returns defaults bound to the farm. Setters call
 * FailIfFrozen before writing, and Update passes the object's XML to SetGlobalSettings only when a
 * farm is attached. SharePoint and SQL failures surface as ConfigurationException, and security
 * failures as UnauthorizedAccessException.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Web;
using System.Xml;
using System.Xml.Serialization;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

using AldaTec.Common;
using AldaTec.Diagnostics;
using AldaTec.Platform.Configuration;
using AldaTec.Platform.Deployment;

namespace AldaTec.CopyMove.Configuration 
{
	[Serializable]
	[XmlRoot("GlobalSettings", Namespace="http://www.aldatec.example/copymove", IsNullable=false)]
	public class GlobalSettings : ConfigurationElement
	{
		private static readonly ILog _log = LogManager.GetLogger("GlobalSettings");
		/// <summary>
		/// Dots in the assembly name become underscores, so an assembly named A.B gives the key
		/// A_B_CopyMoveSettings; renaming the assembly changes where settings are read and written.
		/// </summary>
		private static readonly string SETTINGS_KEY = 
			Assembly.GetExecutingAssembly().GetName().Name.Replace('.', '_') + "_CopyMoveSettings";

        /// <summary>
        /// DateTime.MinValue stands for a first-install date that has not been set.
        /// </summary>
        private DateTime installed = DateTime.MinValue;
		private bool allowUserSites = true;
		private bool includeVersionHistoryByDefault = true;
        private bool useRecycleBin = true;
		private bool warnOnVersionHistoryLoss = true;
		private bool warnOnContentTypeLoss = false;
		/// <summary>
		/// Zero, the default, is not a real limit: the getters of both limits turn zero or a
		/// negative value into a fallback.
		/// </summary>
		private int maxTransactionItemCount = 0;
		private int maxTransactionSize = 0;
        private bool includeItemPermissionsByDefault = false;

		/// <summary>
		/// Both lists are created lazily by their getters and may stay null; HasSiteCollectionUrls
		/// and HasCompatibleLists check for null without creating them.
		/// </summary>
		private ConfigurationStringCollection siteUrls;
		private ConfigurationStringCollection compatibleLists;

		private string temporaryFilesLocation = null;

		/// <summary>
		/// The farm is where Update writes. It is set by the farm constructor or by Load after
		/// deserialization, and while it is null Update writes nothing.
		/// </summary>
		[NonSerialized]
		private SPFarm _globalContext = null;
	
		/// <summary>
		/// XmlSerializer uses this constructor in GetXml, so a deserialized object has no farm
		/// until Load assigns one.
		/// </summary>
		public GlobalSettings()
		{
			allowUserSites = true;
		}

		public GlobalSettings(SPFarm context)
		{
			_globalContext = context;
		}

		/// <summary>
		/// A non-empty site URL list is frozen along with this object. An empty one is dropped to
		/// null, so a later read of SiteUrls creates a new, empty collection.
		/// </summary>
		protected override void OnFreeze()
		{
			if (this.HasSiteCollectionUrls)
			{
				siteUrls.Freeze();
			}
			else
			{
				siteUrls = null;
			}
		}

		[XmlElement(ElementName="FirstInstallDate")]
		public DateTime FirstInstall
		{
			get { return installed; }
			set { FailIfFrozen(); installed = value; }
		}

		/// <summary>
		/// There is no setter: XmlSerializer fills this read-only collection through the getter,
		/// which creates it on first read with this object as owner.
		/// </summary>
		[XmlArray(ElementName="SiteCollectionUrls")]
		[XmlArrayItem(ElementName="SiteCollectionUrl")]
		public ConfigurationStringCollection SiteUrls
		{
			get { 
				if (this.siteUrls == null)
				{
					this.siteUrls = new ConfigurationStringCollection(this);
				}
				return siteUrls;
			}
		}

		[XmlArray(ElementName="CompatibleLists")]
		[XmlArrayItem(ElementName="Lists")]
		public ConfigurationStringCollection CompatibleLists
		{
			get { 
				if (this.compatibleLists == null)
				{
					this.compatibleLists = new ConfigurationStringCollection(this);
				}
				return compatibleLists;
			}
		}

		[XmlElement(ElementName="IncludeVersionHistoryByDefault")]
		public bool IncludeVersionHistoryByDefault
		{
			get { return includeVersionHistoryByDefault; }
			set { FailIfFrozen(); includeVersionHistoryByDefault = value; }
		}

        [XmlElement(ElementName = "IncludeItemPermissionsByDefault")]
        public bool IncludeItemPermissionsByDefault
        {
            get { return includeItemPermissionsByDefault; }
            set { FailIfFrozen(); includeItemPermissionsByDefault = value; }
        }

		[XmlElement(ElementName="AllowUserSiteCollections")]
		public bool AllowUserSites
		{
			get { return allowUserSites; }
			set { FailIfFrozen(); allowUserSites = value; }
		}

        [XmlElement(ElementName = "UseRecycleBin")]
        public bool UseRecycleBin
        {
            get { return useRecycleBin; }
            set { FailIfFrozen(); useRecycleBin = value; }
        }

		[XmlElement(ElementName="WarnOnVersionHistoryLoss")]
		public bool WarnOnVersionHistoryLoss
		{
			get { return warnOnVersionHistoryLoss; }
			set { FailIfFrozen(); warnOnVersionHistoryLoss = value; }
		}

		[XmlElement(ElementName="WarnOnContentTypeLoss")]
		public bool WarnOnContentTypeLoss
		{
			get { return warnOnContentTypeLoss; }
			set { FailIfFrozen(); warnOnContentTypeLoss = value; }
		}

		[XmlElement(ElementName="MaxTransactionItemCount")]
		public int MaxTransactionItemCount
		{
			// A stored value of 0 or less reads as 200; for example, setting -5 and then reading
			// gives 200. Because XmlSerializer reads the getter, the fallback is also the value
			// that gets saved.
			get { return (this.maxTransactionItemCount <= 0 ? 200 : this.maxTransactionItemCount); }
			set { FailIfFrozen(); maxTransactionItemCount = value; }
		}

		[XmlElement(ElementName = "MaxTransactionSize")]
		public int MaxTransactionSize
		{
			// Follows the same rule as MaxTransactionItemCount, with a fallback of 250.
			get { return (this.maxTransactionSize <= 0 ? 250 : this.maxTransactionSize); }
			set { FailIfFrozen(); maxTransactionSize = value; }
		}

		[XmlElement(ElementName="TemporaryFilesLocation")]
		public string TemporaryFilesLocation
		{
			get
			{
				// An empty value is replaced by the LOGS\AldaTec folder under the SharePoint setup
				// path, and that path is cached in the field. The getter therefore writes even
				// when the object is frozen.
				if (String.IsNullOrEmpty(this.temporaryFilesLocation))
				{
                	this.temporaryFilesLocation = SPUtility.GetGenericSetupPath("LOGS\\AldaTec");
				}
				return this.temporaryFilesLocation;
			}
			set { FailIfFrozen(); this.temporaryFilesLocation = value; }
		}

		/// <summary>
		/// Derived from the list and left out of the XML; a null list and an empty list both give
		/// false.
		/// </summary>
		[XmlIgnore]
		public bool HasSiteCollectionUrls
		{
			get { return siteUrls != null && siteUrls.Count > 0; }
		}

		[XmlIgnore]
		public bool HasCompatibleLists
		{
			get { return this.compatibleLists != null && this.compatibleLists.Count > 0; }
		}

		/// <summary>
		/// FailIfFrozen runs first, so a frozen instance is checked before anything is written.
		/// </summary>
		public void Update()
		{
			FailIfFrozen();

			if (_globalContext != null)
			{
				SetGlobalSettings(GetXml());
			}
		}

		/// <summary>
		/// Reads the settings of the local farm, the one the code runs in.
		/// </summary>
		public static GlobalSettings Load()
		{
			return Load(SPFarm.Local);
		}
		
		public static GlobalSettings Load(SPFarm farm)
		{
			GlobalSettings globalSettings;
			string settings = GetGlobalSettings(farm);
			// A null or empty stored string yields a fresh default object rather than a
			// deserialization error.
			if (!String.IsNullOrEmpty(settings))
			{
				globalSettings = GetXml(settings);
				globalSettings._globalContext = farm;
			}
			else
			{
				// no settings in the DB, returns a default version
				globalSettings = new GlobalSettings(farm);
			}

			return globalSettings;
		}

		/// <summary>
		/// XmlSerializer reports malformed or mismatched XML as InvalidOperationException, which is
		/// rethrown as XmlException with the original as the inner exception.
		/// </summary>
		private static GlobalSettings GetXml(string configXml)
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(GlobalSettings), "http://www.aldatec.example/copymove");
				using (XmlTextReader xmlReader = new XmlTextReader(new StringReader(configXml)))
				{
					return ((GlobalSettings)serializer.Deserialize(xmlReader));
				}
			}
			catch (InvalidOperationException e)
			{
				throw new XmlException(e.Message, e);
			}
		}

		private static string GetGlobalSettings(SPFarm farm)
		{
			// Returns null when neither key holds an object or the stored value is null; Load then
			// falls back to defaults.
			string settingsStr = null;
			try
			{
				PersistedString settings = (PersistedString)farm.GetObject(
					SETTINGS_KEY, 
					farm.Id, 
					typeof(PersistedString));
				// The second key is only ever read. SetGlobalSettings always saves under
				// SETTINGS_KEY, so settings found here move to that key on the next Update.
				if (settings == null)
				{
					settings = (PersistedString)farm.GetObject(
						"BRIRERELCopyMoveSettings2", 
						farm.Id, 
						typeof(PersistedString));
				}
				if (settings != null && settings.Value != null)
				{
					// make a copy of the config
					settingsStr = settings.Value;
				}
			}
			catch (SPException e)
			{
				throw new ConfigurationException(e.Message, e);
			}
			catch (SqlException e)
			{
				throw new ConfigurationException(e.Message, e);
			}
			return settingsStr;
		}

		/// <summary>
		/// Reuses the persisted object under SETTINGS_KEY, or creates one as a child of the farm.
		/// It then replaces the whole value with the new XML and calls Update to store it.
		/// </summary>
		private void SetGlobalSettings(string configXml)
		{
			try
			{
				PersistedString settings = (PersistedString)_globalContext.GetObject(
					SETTINGS_KEY, 
					_globalContext.Id, 
					typeof(PersistedString));

				if (settings == null)
				{
					settings = new PersistedString(SETTINGS_KEY, _globalContext);
				}
				settings.Value = configXml;
				settings.Update();
			}
			catch (ArgumentOutOfRangeException e)
			{
				// C# requires this catch to come before the ArgumentException one, since
				// ArgumentOutOfRangeException derives from ArgumentException.
				throw new ConfigurationException(e.Message, e);
			}
			catch (SPDuplicateObjectException e)
			{
				throw new ConfigurationException(e.Message, e);
			}
			catch (ArgumentException e)
			{
				throw new ConfigurationException(e.Message, e);
			}
			catch (InvalidOperationException e)
			{
				throw new ConfigurationException(e.Message, e);
			}
			catch (SecurityException e)
			{
				// Security failures are reported as UnauthorizedAccessException. An
				// UnauthorizedAccessException raised directly passes through unchanged.
				throw new UnauthorizedAccessException(e.Message, e);
			}
			catch (SPDeletedConcurrencyException e)
			{
				throw new ConfigurationException(e.Message, e);
			}
			catch (SPUpdatedConcurrencyException e)
			{
				throw new ConfigurationException(e.Message, e);
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (SPException e)
			{
				throw new ConfigurationException(e.Message, e);
			}
			catch (SqlException e)
			{
				throw new ConfigurationException(e.Message, e);
			}
		}

		/// <summary>
		/// A SharePoint persisted object whose only stored data is one string; the Guid attribute
		/// gives the type a fixed identity in the configuration store.
		/// </summary>
		[System.Runtime.InteropServices.Guid("FC200FB3-4678-48ac-A9BD-352F7EED1A56")]
		public class PersistedString : SPPersistedObject
		{
			/// <summary>
			/// A parameterless constructor, used when SharePoint rebuilds the object from storage.
			/// </summary>
			public PersistedString()
			{
			}

			public PersistedString(string name, SPPersistedObject parent)
				: base(name, parent)
			{
			}

			/// <summary>
			/// SharePoint saves only fields marked Persisted, so this string is the one value kept.
			/// </summary>
			[Persisted]
			private string str;

			public string Value
			{
				get { return str; }

				set { str = value; }
			}

			public override string DisplayName
			{
				get
				{
					return "BRIREREL CopyMove Global Settings";
				}
			}
		}
	}
}

/*
 * Keeps platform settings as XML in a farm-level persisted object. Load reads the XML through
 * GetSettingsXmlFromStore and deserializes it bound to the farm, or returns fresh defaults when
 * nothing is stored. Update passes GetXml's result to Persist, which writes it under the
 * assembly-derived object name. SharePoint and SQL errors on either path are rethrown as
 * ConfigurationException; a SecurityException while saving becomes UnauthorizedAccessException.
 */
namespace AldaTec.Platform.Configuration
{
    using System;
    using System.Data.SqlClient;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Xml;
    using System.Xml.Serialization;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;

    /// <summary>
    /// Encapsulates configuration settings for the platform.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "http://www.aldatec.com/platform", IsNullable = false)]
    public class PlatformSettings : ConfigurationElement
    {
        // ReSharper disable InconsistentNaming
        private static readonly string _objectName;
        // ReSharper restore InconsistentNaming

        private bool _enableDetailedLogging;

        /// <summary>
        /// Private and NonSerialized, so the farm is never part of the stored XML; Load and the
        /// SPFarm constructor set it.
        /// </summary>
        [NonSerialized]
        private SPFarm _farm;

        static PlatformSettings()
        {
            // Derived from the assembly name: dots become underscores and _PlatformSettings is
            // appended, so an assembly named A.B stores its settings as A_B_PlatformSettings.
            _objectName = string.Concat(Assembly.GetExecutingAssembly().GetName().Name.Replace('.', '_'), "_PlatformSettings");
        }

        #region Fields

        private readonly AldaTec.Diagnostics.ILog _log = AldaTec.Diagnostics.LogManager.GetLogger();

        #endregion

        #region Ctors

        public PlatformSettings() : base(new Guid("8EC84F66-B4A0-4938-8323-9ABDE6291976"))
        {
        }

        public PlatformSettings(SPFarm context) : this()
        {
            _farm = context;
        }

        #endregion

        /// <summary>
        /// Stored documents must use the element name EnabledDetailedLogging for this value to
        /// round-trip.
        /// </summary>
        [XmlElement(ElementName = "EnabledDetailedLogging")]
        public bool EnabledDetailedLogging
        {
            get
            {
                return _enableDetailedLogging;
            }

            set
            {
                FailIfFrozen();
                _enableDetailedLogging = value;
            }
        }

        #region Public methods

        public void Update()
        {
            FailIfFrozen();
            // Without a farm, as for an instance from the parameterless constructor or from
            // Deserialize alone, Update does nothing after the frozen check.
            if (_farm != null)
            {
                Persist(GetXml());
            }
        }

        #endregion

        #region Static methods

        internal static PlatformSettings Load()
        {
            return Load(SPFarm.Local);
        }

        internal static PlatformSettings Load(SPFarm context)
        {
            PlatformSettings settings;

            string xml = GetSettingsXmlFromStore(context);
            // Null or empty XML, including the case where neither store object exists, yields a
            // new default instance bound to the farm.
            if (!string.IsNullOrEmpty(xml))
            {
                settings = Deserialize(xml);
                // The farm reference is not deserialized, so it is set here to let a later Update
                // save back to the same farm.
                settings._farm = context;
            }
            else
            {
                settings = new PlatformSettings(context);
            }

            return settings; 
        }

        internal static PlatformSettings Deserialize(string xml)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(PlatformSettings), "http://www.aldatec.com/platform");
                using (XmlTextReader reader = new XmlTextReader(new StringReader(xml)))
                {
                    // DTDs are rejected, so input containing a DOCTYPE fails to parse rather than
                    // being processed.
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    return (PlatformSettings)serializer.Deserialize(reader);
                }
            }
            catch (InvalidOperationException e)
            {
                // XmlSerializer reports malformed or mismatched XML as InvalidOperationException;
                // it is rethrown as XmlException with the original attached.
                throw new XmlException(e.Message, e);
            }
        }

        private static string GetSettingsXmlFromStore(SPFarm farm)
        {
            string xml = null;

            try
            {
                // Read the new serialized platform settings first. If we can't read it, look for the legacy object.
                PersistedString persistedString = (PersistedString)farm.GetObject(_objectName, farm.Id, typeof(PersistedString));
                if (persistedString == null)
                {
                    // The legacy SPPlatformSettings object is tried only when the current name is
                    // missing. Persist always writes the current name, so after the first Update
                    // the legacy object is no longer read.
                    persistedString = (PersistedString)farm.GetObject("SPPlatformSettings", farm.Id, typeof(PersistedString));
                }

                if (persistedString != null)
                {
                    if (persistedString.Value != null)
                    {
                        xml = persistedString.Value;
                    }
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

            return xml;
        }

        private void Persist(string xml)
        {
            try
            {
                PersistedString persistedString = (PersistedString)_farm.GetObject(_objectName, _farm.Id, typeof(PersistedString));
                if (persistedString == null)
                {
                    // Creates the store object on the first save; the Update call below saves
                    // either this new object or the existing one.
                    persistedString = new PersistedString(_objectName, _farm);
                }

                persistedString.Value = xml;
                persistedString.Update();
            }
            catch (ArgumentOutOfRangeException e)
            {
                // ArgumentOutOfRangeException derives from ArgumentException, so this catch must
                // come before the broader one further down.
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
                // A security failure while saving surfaces as UnauthorizedAccessException rather
                // than as ConfigurationException.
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
            catch (SPException e)
            {
                throw new ConfigurationException(e.Message, e);
            }
            catch (SqlException e)
            {
                throw new ConfigurationException(e.Message, e);
            }
        }

        #endregion

        /// <summary>
        /// Holds the settings XML as one persisted string; DisplayName gives every instance the
        /// same fixed label.
        /// </summary>
        [Guid("9FA7165D-D68A-4d21-B2EF-269189BCA01A")]
        public class PersistedString : SPPersistedObject
        {
            [Persisted]
            string str;

            #region Constructors

            public PersistedString()
            {
            }

            public PersistedString(string name, SPPersistedObject parent) : base(name, parent)
            {
            }

            #endregion

            public override string DisplayName
            {
                get
                {
                    return "SharePoint Products Platform Settings";
                }
            }

            public string Value
            {
                get
                {
                    return str;
                }

                set
                {
                    str = value;
                }
            }
        }
    }
}

using System;
using System.IO;
using System.Runtime.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using AldaTec.Diagnostics;

namespace AldaTec.CopyMove
{
    [System.Xml.Serialization.XmlRoot("CopyMoveWebApplicationConfiguration", Namespace = "http://www.vendor.example/copymove", IsNullable = false)]
    [DataContract(Namespace = "http://www.vendor.example/copymove")]
    [System.Xml.Serialization.XmlType(TypeName = "CopyMoveWebApplicationConfiguration")]
    public class CopyMoveWebApplicationConfiguration : CopyMoveBaseConfiguration
    {
        /// <summary>
        /// Same key string as the list configuration, but stored in the web application property
        /// bag.
        /// </summary>
        public const string PropertyKey = "CopyMoveConfiguration";

        /// <summary>
        /// Gets the class logger
        /// </summary>
        private readonly ILog Log = LogManager.GetLogger();

        /// <summary>
        /// Set only by Create and Load. Delete and Update need an instance from one of those.
        /// </summary>
        [NonSerialized]
        private SPWebApplication _webApplication;

        #region Ctors

        public CopyMoveWebApplicationConfiguration()
        {
        }

        #endregion

        /// <summary>
        /// Gets or sets the URL of the links list used by this web application.
        /// </summary>
        [DataMember(Order = 2)]
        public string LinksListUrl
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore]
        [System.Web.Script.Serialization.ScriptIgnore]
        public bool HasData
        {
            get
            {
                // Only LinksListUrl counts. With an empty URL, Update clears the stored property
                // even when EnabledActions is set.
                if (!string.IsNullOrEmpty(LinksListUrl))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the links list is enabled on this web application:
        /// either no URL is configured (default behaviour) or an explicit http(s) URL is configured.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public bool IsLinksListEnabled
        {
            get
            {
                // This differs from IsLinksListConfigured only for an empty URL: that case is
                // enabled here but not configured there. Any non-http(s) value turns the links
                // list off.
                if (string.IsNullOrEmpty(LinksListUrl))
                {
                    // Ensure backward compatibility
                    return true; // legacy support on SPF
                }

                if (LinksListUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                {
                    return true; // Explicit URL: http://server-name/sites/copymove/Lists/userlinks
                }

                if (LinksListUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    return true; // Explicit URL: https://server-name/sites/copymove/Lists/userlinks
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the links list URL is configured at web application level (for any non-default URL)
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public bool IsLinksListConfigured
        {
            get
            {
                if (string.IsNullOrEmpty(LinksListUrl))
                {
                    return false;
                }

                if (LinksListUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                {
                    return true; // Explicit URL: http://server-name/sites/copymove/Lists/userlinks
                }

                if (LinksListUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    return true; // Explicit URL: https://server-name/sites/copymove/Lists/userlinks
                }

                return false;
            }
        }


        public static CopyMoveWebApplicationConfiguration Create(
            SPWebApplication webApplication)
        {
            return new CopyMoveWebApplicationConfiguration
            {
                _webApplication = webApplication
            };
        }

        /// <summary>
        /// Gets the current configuration on the web application if the SPContext.Current is available.
        /// </summary>
        public static CopyMoveWebApplicationConfiguration Load(bool cached = false)
        {
            CopyMoveWebApplicationConfiguration result = null;
            if (SPContext.Current != null)
            {
                result = Load(SPContext.Current.Site.WebApplication);
                // Both operands of & are evaluated, with the same result as && here. Without
                // SPContext the result is null even when cached is true.
                if (result == null & cached)
                {
                    // Prevent NULLs for this application page
                    result = new CopyMoveWebApplicationConfiguration();
                }
            }

            return result;
        }

        /// <summary>
        /// Loads CopyMove configuration from the Web Application property bag
        /// </summary>
        /// <exception cref="CopyMoveConfigurationException">Indicates a failure to read configuration due to either version incompatibility, syntax or IO error</exception>
        public static CopyMoveWebApplicationConfiguration Load(SPWebApplication webApplication)
        {
            CopyMoveWebApplicationConfiguration result;
            try
            {
                // A missing, empty or non-string property yields null. The full JSON is written to
                // the debug log.
                var json = webApplication.Properties[PropertyKey] as string;

                if (!string.IsNullOrEmpty(json))
                {
                    LogManager.GetLogger().Debug("Loaded the CopyMove configuration for the Web Application '" +
                        webApplication.Name + "'; JSON='" + json + "'");
                    result = FromJson(json);
                    result._webApplication = webApplication;
                }
                else
                {
                    result = null;
                }
            }
            catch (IOException e)
            {
                throw new CopyMoveConfigurationException(e.Message, e);
            }
            catch (SPException e)
            {
                throw new CopyMoveConfigurationException(e.Message, e);
            }

            return result;
        }

        public static CopyMoveWebApplicationConfiguration FromXml(string xml)
        {
            return FromXml<CopyMoveWebApplicationConfiguration>(xml);
        }

        public static CopyMoveWebApplicationConfiguration FromJson(string json)
        {
            return FromJson<CopyMoveWebApplicationConfiguration>(json);
        }

        /// <summary>
        /// Removes the configuration from the web application
        /// </summary>
        public void Delete()
        {
            try
            {
                // The property is cleared only when a string is stored, which avoids an Update
                // when nothing is there.
                if (_webApplication.Properties[PropertyKey] is string)
                {
                    _webApplication.Properties[PropertyKey] = null;
                    _webApplication.Update();
                }
            }
            catch (IOException e)
            {
                throw new CopyMoveConfigurationException(e.Message, e);
            }
            catch (SPException e)
            {
                throw new CopyMoveConfigurationException(e.Message, e);
            }
        }

        /// <summary>
        /// Stores the configuration on the web application
        /// </summary>
        /// <exception cref="CopyMoveConfigurationException">Indicates a failure to store configuration due to either version incompatibility, syntax or IO error</exception>
        public void Update()
        {
            try
            {
                // Unlike the list configuration, this always writes and calls Update, with no
                // comparison against the stored value. No data stores null, which Load reads as no
                // configuration.
                if (HasData)
                {
                    var json = ToJson();
                    Log.Debug("Updating the CopyMove configuration for the Web Application '" +
                        _webApplication.Name + "'; JSON='" + json + "'");

                    _webApplication.Properties[PropertyKey] = json;
                }
                else
                {
                    Log.Debug("Deleting the CopyMove configuration for the Web Application '" +
                        _webApplication.Name + "'");
                    _webApplication.Properties[PropertyKey] = null;
                }

                _webApplication.Update();
            }
            catch (IOException e)
            {
                throw new CopyMoveConfigurationException(e.Message, e);
            }
            catch (SPException e)
            {
                throw new CopyMoveConfigurationException(e.Message, e);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            var other = obj as CopyMoveWebApplicationConfiguration;
            if (other == null)
            {
                return false;
            }

            // Ordinal, case-sensitive comparison, so URLs differing only in case are not equal.
            if (LinksListUrl != null ? !LinksListUrl.Equals(other.LinksListUrl) : other.LinksListUrl != null)
            {
                return false;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();

            if (LinksListUrl != null)
            {
                // Same scheme as the list configuration, hash = 30 * hash + value; a null URL adds
                // nothing.
                hash += (29*hash) + LinksListUrl.GetHashCode();
            }

            return hash;
        }
    }
}

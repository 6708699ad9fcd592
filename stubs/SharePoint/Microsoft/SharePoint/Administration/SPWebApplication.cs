// Stand-in for SharePoint Server 2013: a web application (URL, site collections, settings, job definitions).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>A web application of a web service; its site collections are found by URL.</summary>
    public class SPWebApplication : SPPersistedObject
    {
        [Persisted]
        private List<SPAlternateUrl> alternateUrls;

        [Persisted]
        private string iisPath;

        [Persisted]
        private bool recycleBinEnabled = true;

        [Persisted]
        private int maximumFileSize = 250;

        [Persisted]
        private bool useClaimsAuthentication;

        [Persisted]
        private List<string> blockedFileExtensions;

        [Persisted]
        private List<SPWebConfigModification> modifications;

        [Persisted]
        private List<SPWebConfigModification> appliedModifications;

        [Persisted]
        private List<Guid> features = new List<Guid>();

        [Persisted]
        private int maxItemsPerThrottledOperation = 5000;

        [Persisted]
        private bool allowOMCodeOverrideThrottleSettings = true;

        [Persisted]
        private int maxQueryLookupFields = 12;

        [Persisted]
        private List<SPPrefix> prefixes;

        /// <summary>The list view threshold.</summary>
        public int MaxItemsPerThrottledOperation
        {
            get { return this.maxItemsPerThrottledOperation; }
            set { this.maxItemsPerThrottledOperation = value; }
        }

        public bool AllowOMCodeOverrideThrottleSettings
        {
            get { return this.allowOMCodeOverrideThrottleSettings; }
            set { this.allowOMCodeOverrideThrottleSettings = value; }
        }

        /// <summary>The list view lookup threshold.</summary>
        public int MaxQueryLookupFields
        {
            get { return this.maxQueryLookupFields; }
            set { this.maxQueryLookupFields = value; }
        }

        public SPWebApplication()
        {
        }

        internal SPWebApplication(string name, SPWebService service)
            : base(name, service)
        {
        }

        /// <summary>
        /// STAND-IN ONLY: creates a web application of <paramref name="service"/> answering under
        /// <paramref name="url"/>, served with the web.config in the folder <paramref name="iisPath"/>,
        /// with one content database.
        /// </summary>
        public static SPWebApplication Create(SPWebService service, string name, Uri url, string iisPath)
        {
            SPWebApplication application = new SPWebApplication(name, service);
            application.alternateUrls = new List<SPAlternateUrl> { new SPAlternateUrl(new Uri(url.GetLeftPart(UriPartial.Authority) + "/"), SPUrlZone.Default) };
            application.iisPath = iisPath == null ? null : Path.GetFullPath(iisPath);
            application.Update();
            new SPContentDatabase("WSS_Content_" + name.Replace(" ", string.Empty), application).Update();
            return application;
        }

        /// <summary>The web application answering under the URL, or null.</summary>
        public static SPWebApplication Lookup(Uri requestUri)
        {
            SPFarm farm = SPFarm.Local;
            if (farm == null)
            {
                return null;
            }

            string authority = requestUri.GetLeftPart(UriPartial.Authority);
            return farm.Services.OfType<SPWebService>().SelectMany(s => s.WebApplications)
                .FirstOrDefault(a => a.AlternateUrls.Any(u => string.Equals(u.IncomingUrl, authority, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>The application pool: its process runs as the farm's system account here.</summary>
        public SPApplicationPool ApplicationPool
        {
            get { return new SPApplicationPool(this.Name, Microsoft.SharePoint.StandIn.Principals.SystemAccountLogin); }
        }

        public SPWebService WebService
        {
            get { return this.Parent as SPWebService; }
        }

        public IList<SPAlternateUrl> AlternateUrls
        {
            get { return this.alternateUrls ?? (this.alternateUrls = new List<SPAlternateUrl>()); }
        }

        public Uri GetResponseUri(SPUrlZone zone)
        {
            SPAlternateUrl url = this.AlternateUrls.FirstOrDefault(u => u.UrlZone == zone) ?? this.AlternateUrls.FirstOrDefault();
            return url == null ? null : url.Uri;
        }

        public Uri GetResponseUri(SPUrlZone zone, string path)
        {
            return new Uri(this.GetResponseUri(zone), path ?? string.Empty);
        }

        public Dictionary<SPUrlZone, SPIisSettings> IisSettings
        {
            get
            {
                Dictionary<SPUrlZone, SPIisSettings> settings = new Dictionary<SPUrlZone, SPIisSettings>();
                // Only a Default-zone entry can appear here, built from the stored folder, and
                // none at all without one; SharePoint keeps one entry for each zone the web
                // application is extended to.
                if (this.iisPath != null)
                {
                    settings[SPUrlZone.Default] = new SPIisSettings(new DirectoryInfo(this.iisPath));
                }

                return settings;
            }
        }

        public bool RecycleBinEnabled
        {
            get { return this.recycleBinEnabled; }
            set { this.recycleBinEnabled = value; }
        }

        /// <summary>The largest file (in MB) the web application takes.</summary>
        public int MaximumFileSize
        {
            get { return this.maximumFileSize; }
            set { this.maximumFileSize = value; }
        }

        public bool UseClaimsAuthentication
        {
            get { return this.useClaimsAuthentication; }
            set { this.useClaimsAuthentication = value; }
        }

        public Collection<string> BlockedFileExtensions
        {
            // The list starts empty here, whereas SharePoint starts each web application with a
            // default list of blocked file extensions.
            get { return new Collection<string>(this.blockedFileExtensions ?? (this.blockedFileExtensions = new List<string>())); }
        }

        /// <summary>The managed paths: the root ("", explicit) and "sites" (wildcard) as SharePoint makes them.</summary>
        public SPPrefixCollection Prefixes
        {
            get { return new SPPrefixCollection(this, this.prefixes ?? (this.prefixes = new List<SPPrefix> { new SPPrefix(string.Empty, SPPrefixType.ExplicitInclusion), new SPPrefix("sites", SPPrefixType.WildcardInclusion) })); }
        }

        public SPSiteCollection Sites
        {
            get { return new SPSiteCollection(this, Guid.Empty); }
        }

        public SPContentDatabaseCollection ContentDatabases
        {
            get { return new SPContentDatabaseCollection(this.GetChildren<SPContentDatabase>()); }
        }

        public SPJobDefinitionCollection JobDefinitions
        {
            get { return new SPJobDefinitionCollection(this.GetChildren<SPJobDefinition>()); }
        }

        public Collection<SPWebConfigModification> WebConfigModifications
        {
            get { return new Collection<SPWebConfigModification>(this.modifications ?? (this.modifications = new List<SPWebConfigModification>())); }
        }

        public SPFeatureCollection Features
        {
            get { return new SPFeatureCollection(this, o => ((SPWebApplication)o).features); }
        }

        /// <summary>The site-scoped (or web-scoped) features with the definition id activated in the web application's site collections.</summary>
        public SPFeatureQueryResultCollection QueryFeatures(Guid featureId)
        {
            List<SPFeature> found = new List<SPFeature>();
            foreach (SiteData site in FarmStore.Data.Sites.Where(s => s.WebApplicationId == this.Id).ToList())
            {
                if (site.Features.Contains(featureId))
                {
                    found.Add(new SPFeature(featureId, new SPSite(site.Id)));
                }

                foreach (WebData web in site.Webs.Where(w => w.Features.Contains(featureId)))
                {
                    found.Add(new SPFeature(featureId, new SPSite(site.Id).OpenWeb(web.Id)));
                }
            }

            return new SPFeatureQueryResultCollection(found);
        }

        /// <summary>The features with the definition id in the web application's site collections; with needsUpgrade those older than their definition.</summary>
        public SPFeatureQueryResultCollection QueryFeatures(Guid featureId, bool needsUpgrade)
        {
            return new SPFeatureQueryResultCollection(this.QueryFeatures(featureId).Where(f => !needsUpgrade || (f.Definition != null && f.Version < f.Definition.Version)).ToList());
        }

        /// <summary>
        /// Writes the modifications into the application's web.config: removes what earlier modifications
        /// that are gone added, then ensures each node, attribute or section (in Sequence order).
        /// </summary>
        internal void ApplyWebConfigModifications(IList<SPWebConfigModification> current)
        {
            // Here the web.config is edited at once, in this process, and only the file in the
            // stored folder; SharePoint instead runs a timer job that writes the file on each web
            // server. With no stored folder or no file, the call does nothing and the applied list
            // stays as it was.
            string file = this.iisPath == null ? null : Path.Combine(this.iisPath, "web.config");
            if (file == null || !File.Exists(file))
            {
                return;
            }

            XmlDocument document = new XmlDocument { PreserveWhitespace = true };
            document.Load(file);
            foreach (SPWebConfigModification old in this.appliedModifications ?? new List<SPWebConfigModification>())
            {
                if (current.Any(m => m.Owner == old.Owner && m.Name == old.Name && m.Path == old.Path))
                {
                    continue;
                }

                XmlNode parent = document.SelectSingleNode(old.Path);
                if (parent == null)
                {
                    continue;
                }

                if (old.Type == SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute)
                {
                    ((XmlElement)parent).RemoveAttribute(old.Name);
                }
                else if (old.Type == SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode)
                {
                    XmlNode node = parent.SelectSingleNode(old.Name);
                    if (node != null)
                    {
                        parent.RemoveChild(node);
                    }
                }
            }

            foreach (SPWebConfigModification modification in current.OrderBy(m => m.Sequence))
            {
                XmlNode parent = document.SelectSingleNode(modification.Path);
                if (parent == null)
                {
                    throw new SPException("Failed to apply a web.config modification to file \"" + file + "\". The specified node \"" + modification.Path + "\" was not found in the web.config file.");
                }

                switch (modification.Type)
                {
                    case SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute:
                        ((XmlElement)parent).SetAttribute(modification.Name, modification.Value);
                        break;
                    case SPWebConfigModification.SPWebConfigModificationType.EnsureSection:
                        if (parent.SelectSingleNode(modification.Name) == null)
                        {
                            parent.AppendChild(document.CreateElement(modification.Name));
                        }

                        break;
                    default:
                        if (parent.SelectSingleNode(modification.Name) == null)
                        {
                            XmlDocumentFragment fragment = document.CreateDocumentFragment();
                            fragment.InnerXml = modification.Value;
                            parent.AppendChild(fragment);
                        }

                        break;
                }
            }

            document.Save(file);
            this.appliedModifications = new List<SPWebConfigModification>(current);
            this.Update(true);
        }
    }
}

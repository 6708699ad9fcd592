// Stand-in for SharePoint Server 2013: a feature activated on a farm, web application, site collection or web.
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public sealed class SPFeature
    {
        internal SPFeature(Guid definitionId, object parent)
        {
            this.DefinitionId = definitionId;
            this.Parent = parent;
        }

        public Guid DefinitionId { get; private set; }

        public SPFeatureDefinition Definition
        {
            get { return SPFarm.Local.FeatureDefinitions[this.DefinitionId]; }
        }

        /// <summary>What the feature is activated on: an SPWebService (farm), SPWebApplication, SPSite or SPWeb.</summary>
        public object Parent { get; private set; }

        public SPFeaturePropertyCollection Properties
        {
            get { return this.Definition == null ? new SPFeaturePropertyCollection(new System.Collections.Generic.Dictionary<string, string>()) : this.Definition.Properties; }
        }

        /// <summary>The version the feature was activated or last upgraded with (the definition's version then).</summary>
        public Version Version
        {
            get
            {
                Version version;
                Dictionary<string, Version> versions = FarmStore.Data.FeatureVersions;
                if (versions != null && versions.TryGetValue(this.VersionKey, out version))
                {
                    return version;
                }

                return this.Definition == null ? new Version(0, 0, 0, 0) : this.Definition.Version;
            }
        }

        private string VersionKey
        {
            get
            {
                SPPersistedObject persisted = this.Parent as SPPersistedObject;
                SPSite site = this.Parent as SPSite;
                SPWeb web = this.Parent as SPWeb;
                Guid parentId = persisted != null ? persisted.Id : site != null ? site.ID : web != null ? web.ID : Guid.Empty;
                return parentId + "/" + this.DefinitionId;
            }
        }

        /// <summary>
        /// Brings the feature to its definition's version (when it is older, or always with force).
        /// The stand-in's Feature.xml has no upgrade actions, so only the version changes.
        /// </summary>
        public void Upgrade(bool force)
        {
            SPFeatureDefinition definition = this.Definition;
            if (definition == null || (!force && this.Version >= definition.Version))
            {
                return;
            }

            this.SetVersion(definition.Version);
        }

        internal void SetVersion(Version version)
        {
            string key = this.VersionKey;
            FarmStore.Write(farm =>
            {
                if (farm.FeatureVersions == null)
                {
                    farm.FeatureVersions = new Dictionary<string, Version>();
                }

                farm.FeatureVersions[key] = version;
            });
        }
    }
}
